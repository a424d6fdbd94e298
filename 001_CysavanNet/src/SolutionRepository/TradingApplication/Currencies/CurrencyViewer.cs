/*
 * Shows a live matrix of currency cross rates in a grid and keeps changing them at random. The
 * constructor builds one CurrencyRate per currency, seeds the USD row, derives every other row
 * from it, wires the grid's paint and hover handlers, and then adds one CurrencyRow per rate. Each
 * grid row is a main currency and each column is a quote currency. A timer calls UpdateRate, which
 * moves one pair and writes its inverse into the mirrored pair, and RowUpdated flashes the changed
 * cell. Hover shading pairs each cell with its mirror, which is found by treating a currency's
 * enum value as its row index.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Formats;
using Cysavan.Net.Ui;
using System;

namespace Cysavan.Net.SolutionRepository.TradingApplication.Currencies
{
    public partial class CurrencyViewer : UserControl
    {
        /// <summary>
        /// Keyed by main currency, and the only source of grid rows: PopulateGrid adds rows in this
        /// dictionary's enumeration order.
        /// </summary>
        private readonly Dictionary<CurrencyType, CurrencyRate> rates = new Dictionary<CurrencyType, CurrencyRate>();
        /// <summary>
        /// Drives UpdateRate, and is disposed explicitly in the designer's Dispose.
        /// </summary>
        private readonly Timer timer = new Timer();
        private readonly Random random = new Random();

        /// <summary>
        /// These colours are alpha-blended over whatever colour a cell already has. Blue marks the
        /// hovered cell, row and column, and orange marks its mirror. The alpha values set how
        /// strongly each layer shows through.
        /// </summary>
        private readonly Color hotRowColumnColor = Color.FromArgb(40, Color.Blue);
        private readonly Color hotMirroredRowColumnColor = Color.FromArgb(40, Color.Orange);
        private readonly Color hotSelectorColor = Color.FromArgb(120, Color.Blue);
        private readonly Color hotMirroredSelectorColor = Color.FromArgb(120, Color.Orange);
        private readonly Color hotCellColor = Color.FromArgb(70, Color.Blue);
        private readonly Color hotMirroredCellColor = Color.FromArgb(120, Color.Orange);

        /// <summary>
        /// Base colouring for cells above the diagonal, where the column currency's enum value is
        /// greater than the row's visible index.
        /// </summary>
        private readonly Cysavan.Net.Ui.Appearance topRight = new Cysavan.Net.Ui.Appearance(Color.Black, Color.FromArgb(255, 253, 242), true,
            Color.FromArgb(255, 249, 209), GradientDirection.Vertical);

        /// <summary>
        /// Base colouring for cells below the diagonal.
        /// </summary>
        private readonly Cysavan.Net.Ui.Appearance bottomLeft = new Cysavan.Net.Ui.Appearance(Color.Black, Color.AliceBlue, true,
            Color.FromArgb(214, 234, 254), GradientDirection.Vertical);

        public CurrencyViewer()
        {
            // This must run first, because it creates the grid that every later step configures.
            InitializeComponent();

            // Create the rates
            foreach (CurrencyType c in Enum.GetValues(typeof (CurrencyType)))
            {
                // Each CurrencyRate starts with defaults; only the USD row is seeded below, and
                // PopulateCrossRates fills the rest.
                rates.Add(c, new CurrencyRate(c));
            }

            // Set some rates
            rates[CurrencyType.USD][CurrencyType.USD].Rate = 1;
            // Each value is the USD row's rate for that column currency. For example, the USD row
            // shows 86.987 under JPY, and the JPY row later gets its values by dividing by this
            // number.
            rates[CurrencyType.USD][CurrencyType.CAD].Rate = 1.0376996274658337;
            rates[CurrencyType.USD][CurrencyType.EUR].Rate = 0.7780890133831311;
            rates[CurrencyType.USD][CurrencyType.GBP].Rate = 0.6549217368524461;
            rates[CurrencyType.USD][CurrencyType.JPY].Rate = 86.98677800974252;
            rates[CurrencyType.USD][CurrencyType.AUD].Rate = 1.1314777098891151;
            rates[CurrencyType.USD][CurrencyType.ZAR].Rate = 7.55452478261855;
            rates[CurrencyType.USD][CurrencyType.SEK].Rate = 7.370011423517706;
            rates[CurrencyType.USD][CurrencyType.CHF].Rate = 1.0515003859006415;
            rates[CurrencyType.USD][CurrencyType.DKK].Rate = 5.7982106721865625;
            rates[CurrencyType.USD][CurrencyType.HKD].Rate = 7.775928834699306;
            rates[CurrencyType.USD][CurrencyType.INR].Rate = 47.26568038946921;
            rates[CurrencyType.USD][CurrencyType.ILS].Rate = 3.8585010495122853;
            rates[CurrencyType.USD][CurrencyType.ISK].Rate = 162.91951775822744;
            rates[CurrencyType.USD][CurrencyType.RUB].Rate = 30.43121024923161;
            rates[CurrencyType.USD][CurrencyType.MAD].Rate = 8.63818943549432;

            // Create the missing rates
            PopulateCrossRates();

            // Prepare grid headers and columns
            Header h = new Header();
            // One column per currency, whose id and caption are both the enum name. That lets
            // PaintCell and GetMirroredCell parse Column.Id back into a CurrencyType, and lets
            // e.Row[id] match CurrencyRowField.Id.
            foreach (CurrencyType c in Enum.GetValues(typeof(CurrencyType)))
            {
                Column col = new Column(c.ToString(), c.ToString(), 50, ContentAlignment.MiddleCenter, true, true);
                col.Format = new Cysavan.Net.Formats.StringFormat("0.###");
                // Sorting stays off because the diagonal colouring and the mirror lookup compare
                // row positions with currency enum values.
                col.Sortable = false;
                col.Editable = false;
                h.Add(col);
            }

            grid.Headers.Add(h);

            // PaintRow draws the row-selector labels in this same bold caption font, so row and
            // column labels match.
            h.Appearance.ColumnCaptionFont = new Font(SystemFonts.CaptionFont, FontStyle.Bold);
            
            // The row selector is widened so that PaintRow can draw the main currency name in it.
            grid.RowSelector.Width = 40;
            grid.RowSelector.Visible = true;

            // CurrencyRow exposes no hierarchical fields, so expansion buttons would serve no
            // purpose.
            grid.Hierarchy.ButtonBehaviour = ExpansionButtonBehaviour.HideAlways;
            // Selection is disabled, so the only cell emphasis comes from the hover shading in the
            // paint handlers.
            grid.Selection.Enabled = false;

            grid.Highlighting.Fading = false;
            grid.Highlighting.Color = Color.FromArgb(150, grid.Highlighting.Color);

            grid.Appearance.VerticalLines = true;
            grid.Appearance.HorizontalLines = true;
            grid.Appearance.HorizontalFullSizeLines = false;
            grid.Appearance.VerticalFullSizeLines = false;
            // Even and odd rows get the same back colour, so only the triangle colours set in
            // PaintCell set rows apart.
            grid.Appearance.EvenRows.BackColor  = grid.BackColor;
            grid.Appearance.OddRows.BackColor = grid.BackColor;

            // Leaving a cell must repaint both it and its mirror, with their rows and columns, so
            // that the old hover and mirror tints are cleared.
            grid.CellLeave += (sender, e) =>
            {
                InvalidateCell(e.Cell);
                InvalidateCell(GetMirroredCell(e.Cell));
            };
            // Entering a cell repaints it and its mirror so that the new hover and mirror tints
            // appear.
            grid.CellEnter += (sender, e) =>
            {
                InvalidateCell(e.Cell);
                InvalidateCell(GetMirroredCell(e.Cell));
            };
            // The cursor is read at paint time, not taken from the event. The column under the
            // cursor gets a blue caption. Otherwise the caption turns orange if it is the column
            // of the hovered cell's mirror, which is the column of the hovered row's currency.
            grid.PaintColumnCaption += (sender, e) =>
            {
                Point p = e.Grid.PointToClient(Cursor.Position);
                if (p.X >= e.VisibleBounds.Left && p.X < e.VisibleBounds.Right && e.Grid.HitTests.CellTest(p) != null)
                {
                    e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, hotSelectorColor);
                    e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                        hotSelectorColor);
                }
                else
                {
                    Cell mirroredCell = GetMirroredCell(e.Grid.HitTests.CellTest(p));
                    if (mirroredCell != null && mirroredCell.Column != null && mirroredCell.Column.Equals(e.Column))
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, hotMirroredSelectorColor);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                            hotMirroredSelectorColor);
                    }
                }
            };
            // The hovered row's selector turns blue. Otherwise the selector turns orange if this
            // is the mirror's row, which is the row of the hovered column's currency. For example,
            // hovering USD row, EUR column lights the EUR row selector orange.
            grid.PaintRow += (sender, e) =>
            {
                Point cursorPoint = e.Grid.PointToClient(Cursor.Position);
                if (e.Row.Bounds.Contains(cursorPoint) && e.Grid.HitTests.CellTest(cursorPoint) != null)
                {
                    e.RowSelectorAppearance.BackColor = PaintHelper.AlphaBlend(e.RowSelectorAppearance.BackColor,
                        hotSelectorColor);
                    e.RowSelectorAppearance.GradientEndBackColor = PaintHelper.AlphaBlend(
                        e.RowSelectorAppearance.GradientEndBackColor, hotSelectorColor);
                }
                else
                {
                    Cell mirroredCell = GetMirroredCell(e.Grid.HitTests.CellTest(cursorPoint));
                    if (mirroredCell != null && mirroredCell.Row != null && mirroredCell.Row.VisibleIndex == e.Row.VisibleIndex)
                    {
                        e.RowSelectorAppearance.BackColor = PaintHelper.AlphaBlend(e.RowSelectorAppearance.BackColor,
                            hotMirroredSelectorColor);
                        e.RowSelectorAppearance.GradientEndBackColor = PaintHelper.AlphaBlend(
                            e.RowSelectorAppearance.GradientEndBackColor, hotMirroredSelectorColor);
                    }
                }
                // The selector images are dropped and default painting is finished here. The
                // handler then marks the event handled and draws the main currency name centred in
                // the selector.
                e.Parts &= ~Cysavan.Net.Ui.PaintPart.RowSelectorImages;
                e.PaintAll();
                e.Handled = true;
                if (e.Row != null)
                {
                    using (var drawFormat = new System.Drawing.StringFormat())
                    {
                        drawFormat.Alignment = StringAlignment.Center;
                        e.Graphics.DrawString(((CurrencyRate) e.Row.DataObject).MainCurrency.ToString(),
                            grid.Headers[0].Appearance.ColumnCaptionFont, Brushes.Black, e.RowSelectorBounds, drawFormat);
                    }
                }
            };
            // The field id is the currency name, so it parses back to the column's currency. The
            // flash is green only when the new rate is above PrevRate; an equal or lower rate
            // flashes red, for one second.
            grid.RowUpdated += (sender, e) =>
            {
                CurrencyType currency = (CurrencyType) Enum.Parse(typeof (CurrencyType), e.DataField.Id);
                var rate = (CurrencyRate) e.Row.DataObject;
                var color = rate[currency].Rate > rate[currency].PrevRate
                    ? Color.FromArgb(40, Color.Green)
                    : Color.FromArgb(40, Color.Red);
                e.Row[e.DataField.Id].Highlight(TimeSpan.FromMilliseconds(1000), color);
            };
            // Colours are built up in layers. First comes the triangle base or the diagonal blue
            // tint, then blue for the hovered row and column, then orange for the mirror's row and
            // column. Last, the hovered cell or its mirror gets a stronger tint and a black frame.
            // Each blend adds to the earlier ones, so the order sets the final colour.
            grid.PaintCell += (sender, e) =>
            {
                if (e.Cell.Row != null && e.Cell.Column != null)
                {
                    var columnCurrency = (CurrencyType) Enum.Parse(typeof (CurrencyType), e.Cell.Column.Id);
                    // This compares the column currency's enum value with the row's visible index,
                    // which only lines up while rows stay in enum order. For example, the USD row
                    // against the EUR column falls on one side of the diagonal, and the EUR row
                    // against the USD column falls on the other.
                    if ((int) columnCurrency > e.Cell.Row.VisibleIndex)
                    {
                        e.Appearance.ForeColor = topRight.ForeColor;
                        e.Appearance.BackColor = topRight.BackColor;
                        e.Appearance.GradientEndBackColor = topRight.GradientEndBackColor;
                        e.Appearance.GradientDirection = topRight.GradientDirection;
                        e.Appearance.GradientEnabled = topRight.GradientEnabled;
                    }
                    else if ((int) columnCurrency < e.Cell.Row.VisibleIndex)
                    {
                        e.Appearance.ForeColor = bottomLeft.ForeColor;
                        e.Appearance.BackColor = bottomLeft.BackColor;
                        e.Appearance.GradientEndBackColor = bottomLeft.GradientEndBackColor;
                        e.Appearance.GradientDirection = bottomLeft.GradientDirection;
                        e.Appearance.GradientEnabled = bottomLeft.GradientEnabled;
                    }
                    else
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, Color.FromArgb(40, Color.Blue));
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor, Color.FromArgb(40, Color.Blue));
                    }
                    Point cursorPoint = e.Grid.PointToClient(Cursor.Position);
                    if (e.Cell.Row.Bounds.Contains(cursorPoint))
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, hotRowColumnColor);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor, hotRowColumnColor);
                    }
                    // The column tint applies only while the cursor's x lies strictly inside this
                    // cell's horizontal span and the cursor is over a cell within the grid.
                    if (cursorPoint.X > e.Cell.VisibleBounds.Left && cursorPoint.X < e.Cell.VisibleBounds.Right &&
                        e.Grid.ClientRectangle.Contains(cursorPoint) && e.Grid.HitTests.CellTest(cursorPoint) != null)
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, hotRowColumnColor);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                        hotRowColumnColor);
                    }
                    // This is null whenever the cursor is not over a cell, and then every mirror
                    // tint below is skipped.
                    Cell mirroredCell = GetMirroredCell(e.Grid.HitTests.CellTest(cursorPoint));
                    if (mirroredCell != null && mirroredCell.Row.VisibleIndex == e.Cell.Row.VisibleIndex)
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor,
                            hotMirroredRowColumnColor);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                            hotMirroredRowColumnColor);
                    }
                    if (mirroredCell != null && mirroredCell.Column.VisibleIndex == e.Cell.Column.VisibleIndex)
                    {
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor,
                            hotMirroredRowColumnColor);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                            hotMirroredRowColumnColor);
                    }
                    Cell hoveredCell = e.Grid.HitTests.CellTest(e.Grid.PointToClient(Cursor.Position));
                    if (e.Cell.Equals(hoveredCell) || e.Cell.Equals(mirroredCell))
                    {

                        // The mirror colour takes precedence. A hovered diagonal cell, such as
                        // USD/USD, mirrors to its own row and column, so it is drawn orange rather
                        // than blue.
                        Color color = e.Cell.Equals(mirroredCell) ? hotMirroredCellColor : hotCellColor;
                        e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, color);
                        e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor,
                            color);
                        e.PaintAll();
                        e.Handled = true;
                        e.Render.DrawFrame(Color.Black, e.Cell.VirtualBounds, ButtonBorderStyle.Solid, e.Graphics);
                    }
                }
            };
            // Rows are added only after every paint and update handler is attached, so the first
            // paint already uses them.
            PopulateGrid();

            // Adjust the columns to their content
            grid.Headers[0].AdjustColumns(true, false);
            

            // Create a timer to update the rates periodically
            timer.Tick += (sender, e) =>
            {
                // Each tick changes at most one currency pair.
                UpdateRate();
            };
            // The interval requests one millisecond, so ticks come as fast as the timer delivers
            // them.
            timer.Interval = 1;
            timer.Start();
        }

        /// <summary>
        /// Picks a random pair and scales its rate by a small random factor. It then writes the
        /// reciprocal into the reverse pair, so mirrored cells stay inverses of each other.
        /// </summary>
        public void UpdateRate()
        {
            // The timer is stopped here because DesignMode is only reliable once the control is
            // sited, which has happened by the time a tick fires.
            if (DesignMode)
            {
                timer.Stop();
                return;
            }
            // Next(rates.Count) gives 0 to Count−1, which is cast straight to CurrencyType,
            // relying on enum values that run from zero in steps of one.
            var fromCurrency = (CurrencyType) Enum.ToObject(typeof (CurrencyType), random.Next(rates.Count));
            var toCurrency = (CurrencyType) Enum.ToObject(typeof (CurrencyType), random.Next(rates.Count));
            // Equal currencies are skipped, so diagonal cells keep their rate of 1.
            if (!Equals(fromCurrency, toCurrency))
            {
                double rate = rates[fromCurrency][toCurrency].Rate;

                // Next(200, 400) yields 200 to 399, so the move is between about 0.25% and 0.5%,
                // up or down with equal odds. For example, 0.77809 with amp 1/250 becomes about
                // 0.78120, and the reverse pair becomes about 1.2801.
                double amp = 1.0/random.Next(200, 400);
                amp = random.Next()%2 == 0 ? amp : -amp;

                rate = rate*(1 + amp);
                // A rate that was zero stays zero, so the 1/rate below cannot divide by zero.
                rate = rate == 0 ? rates[fromCurrency][toCurrency].Rate : rate;
                rates[fromCurrency][toCurrency].Rate = rate;
                rates[toCurrency][fromCurrency].Rate = 1/rate;
            }
        }

        /// <summary>
        /// Creates the rates for all currencies expressed in terms of other currencies,
        /// assuming all currencies rate are expressed in term of USD.
        /// </summary>
        /// <remarks>
        /// EUR/GBP = USD/GBP ÷ USD/EUR
        /// </remarks>
        private void PopulateCrossRates()
        {
            // Each non-USD row is derived as USD→currency ÷ USD→main currency. For example, EUR/GBP =
            // 0.6549 / 0.7781 ≈ 0.8417. Pairs with a non-positive USD rate keep their default value.
            foreach (KeyValuePair<CurrencyType, CurrencyRate> entry in rates)
            {
                CurrencyType mainCurrency = entry.Key;
                if (mainCurrency == CurrencyType.USD) continue;
                foreach (CurrencyType currency in Enum.GetValues(typeof (CurrencyType)))
                {
                    // The USD row is never written in this loop because it is skipped as a target,
                    // so these divisors stay the seeded values. The diagonal comes out as exactly
                    // usdToMain/usdToMain, which is 1.
                    double usdToMain = rates[CurrencyType.USD][mainCurrency].Rate;
                    double usdToCurrency = rates[CurrencyType.USD][currency].Rate;
                    if (usdToMain > 0 && usdToCurrency > 0)
                    {
                        entry.Value[currency].Rate = usdToCurrency/usdToMain;
                    }
                }
            }
        }

        /// <summary>
        /// Populates the grid with IDataAccessor objects.
        /// </summary>
        private void PopulateGrid()
        {
            // Rows are added in dictionary order. GetMirroredCell indexes grid.Rows by enum value,
            // so the two orders must agree.
            foreach (KeyValuePair<CurrencyType, CurrencyRate> entry in rates)
            {
                grid.Rows.Add(new CurrencyRow(entry.Value));
            }
        }

        /// <summary>
        /// Returns a cell's mirrored value. In other words it returns the Cell that contains the
        /// number 'Cell'/'Cell'.Column within the Row at position 'Cell'.Column.
        /// </summary>
        /// <param name="cell">The Cell whose mirrored value to return.</param>
        /// <returns>
        /// The Cell whose mirrored value to return or null if either cell, cell.Row, cell.Column 
        /// or cell.Row.DataObject are null
        /// </returns>
        private Cell GetMirroredCell(Cell cell)
        {
            // The mirror of cell (A row, B column) is cell (B row, A column), which holds the
            // inverse rate. The row lookup by (int)columnCurrency depends on rows being in enum order.
            if (cell != null && cell.Row != null && cell.Column != null && cell.Row.DataObject != null)
            {
                // For example, a cell in the CAD row and JPY column reads grid.Rows[(int)JPY] and
                // returns that row's "CAD" field, which holds the inverse rate.
                CurrencyType rowCurrency = ((CurrencyRate) cell.Row.DataObject).MainCurrency;
                var columnCurrency = (CurrencyType) Enum.Parse(typeof (CurrencyType), cell.Column.Id);
                Row mirroredRow = grid.Rows[(int) columnCurrency];
                return mirroredRow == null || mirroredRow[rowCurrency.ToString()] == null ? null : mirroredRow[rowCurrency.ToString()];
            }
            return null;
        }

        /// <summary>
        /// Invalidates a cell and its parent row and column.
        /// </summary>
        /// <param name="cell">The Cell to invalidate.</param>
        private static void InvalidateCell(Cell cell)
        {
            // A hover change tints a whole row and column and their captions, not just one cell.
            // This is why the row, every cell in the column, and the column header are all
            // invalidated.
            if (cell != null)
            {
                cell.Invalidate();
                if (cell.Row != null)
                {
                    cell.Row.Invalidate();
                }
                if (cell.Column != null)
                {
                    cell.Column.InvalidateCells();
                    cell.Column.Invalidate();
                }
            }
        }

        /// <summary>
        /// The designer starts this toggle checked, so highlighting is enabled until the user turns
        /// it off.
        /// </summary>
        private void cbHighlighting_CheckedChanged(object sender, EventArgs e)
        {
            grid.Highlighting.Enabled = cbHighlighting.Checked;
        }
    }
}
