using System;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Provides global grid preferences which are applied after every restart of an application.
    /// </summary>
    public sealed class Preferences
    {
        static Preferences()
        {
            Grid.OddRowsAppearance.BackColor = Color.FromArgb(240, 240, 240);
            Grid.OddRowsAppearance.ForeColor = Color.Black;
            Grid.EvenRowsAppearance.BackColor = Color.FromArgb(255, 255, 255);
            Grid.EvenRowsAppearance.ForeColor = Color.Black;
            Grid.GroupRowAppearance.BackColor = Color.FromArgb(212, 232, 247);
            Grid.GroupRowAppearance.GradientEnabled = true;
            Grid.GroupRowAppearance.GradientDirection = GradientDirection.Vertical;
            Grid.GroupRowAppearance.GradientEndBackColor = Color.FromArgb(167, 211, 239);
            Grid.ColumnPanelAppearance.BackColor = Color.FromArgb(240, 240, 240);
            Grid.ColumnPanelAppearance.GradientDirection = GradientDirection.Vertical;
            Grid.ColumnPanelAppearance.GradientEnabled = true;
            Grid.ColumnPanelAppearance.GradientEndBackColor = Color.FromArgb(220, 220, 220);
            Grid.GroupPanelAppearance.BackColor = Color.FromArgb(240, 240, 240);
            Grid.GroupPanelAppearance.GradientDirection = GradientDirection.Vertical;
            Grid.GroupPanelAppearance.GradientEnabled = true;
            Grid.GroupPanelAppearance.GradientEndBackColor = Color.FromArgb(220, 220, 220);
            Grid.RowSelector.BackColor = Color.FromArgb(240, 240, 240);
            Grid.RowSelector.GradientDirection = GradientDirection.Vertical;
            Grid.RowSelector.GradientEnabled = true;
            Grid.RowSelector.GradientEndBackColor = Color.FromArgb(220, 220, 220);
        }


        public sealed class PreferencesGrid
        {
            private const int defaultRowHeight = 16;
            private const int defaultGroupRowHeight = 20;
            private const int minimalWidthOrHeight = 10;
            private readonly Appearance _columnPanel = new Appearance();
            private readonly Appearance _groupRowAppearance = new Appearance();
            private readonly Appearance _evenCellAppearance = new Appearance();
            private readonly Appearance _groupPanel = new Appearance();
            private readonly TextSettings _groupPanelTextSettings = new TextSettings();
            private readonly Appearance _oddCellAppearance = new Appearance();
            private readonly Appearance _rowSelector = new Appearance();
            private Font _columnCaptionFont = SystemFonts.DefaultFont;
            private int _columnDefaultWidth = 60;
            private int _columnOnGroupPanelDefaultHeight = 20;
            private int _columnPanelHeight = 20;
            private bool _expandGroups = true;
            private Color _focusColor = Color.FromArgb(10, SystemColors.Highlight);
            private Font _groupPanelFont = SystemFonts.MenuFont;
            private int _groupPanelHeight = 24;
            private string _groupPanelText = BabelEncrypt.DecryptString("", 60090);
            private ContentAlignment _groupPanelTextAlignment = ContentAlignment.MiddleCenter;
            private Color _selectionColor = Color.FromArgb(80, SystemColors.Highlight);
            private Color _hotInspectedColor = Color.FromArgb(80, Color.DarkRed);
            private Color _addingDataRowColor = Color.FromArgb(10, Color.Red);
            private Color _backColor = Color.White;

            internal PreferencesGrid() { }

            public Appearance GroupPanelAppearance
            {
                get { return this._groupPanel; }
            }

            /// <summary>
            /// Gets or sets the font used to draw the group panel label.
            /// </summary>
            /// <exception cref="ArgumentNullException">
            /// The <b>Font</b> is null.
            /// </exception>
            public Font GroupPanelFont
            {
                get { return this._groupPanelFont; }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    _groupPanelFont = value;
                }
            }

            public Font ColumnCaptionFont
            {
                get { return this._columnCaptionFont; }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    _columnCaptionFont = value;
                }
            }

            /// <summary>
            /// Specifies the text alignment on the group panel labels.
            /// </summary>
            /// <value>One of the ContentAlignment enum values. The default is
            /// MiddleCenter.</value>
            public ContentAlignment GroupPanelTextAlignment
            {
                get { return this._groupPanelTextAlignment; }
                set { this._groupPanelTextAlignment = value; }
            }

            /// <summary>
            /// Secifying the message at the group panel label background.
            /// </summary>
            public string GroupPanelText
            {
                get { return this._groupPanelText; }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (!(this._groupPanelText.Equals(value)))
                    {
                        this._groupPanelText = value;
                    }
                }
            }

            public Appearance ColumnPanelAppearance
            {
                get { return this._columnPanel; }
            }

            /// <summary>
            /// Gets or sets the height of the <see cref="Cysavan.Net.Ui.Grid.ColumnPanel"/> row.
            /// </summary>
            public int ColumnPanelHeight
            {
                get { return this._columnPanelHeight; }
                set { _columnPanelHeight = value; }
            }

            /// <summary>
            /// Gets or sets the height of the grid's group panel.
            /// </summary>
            public int GroupPanelHeight
            {
                get { return this._groupPanelHeight; }
                set { this._groupPanelHeight = value; }
            }

            /// <summary>
            /// Gets the minimal <see cref="Cysavan.Net.Ui.Column"/> width.
            /// </summary>
            public int ColumnMinimalWidth
            {
                get { return PreferencesGrid.minimalWidthOrHeight; }
            }

            /// <summary>
            /// Gets the minimal <see cref="Cysavan.Net.Ui.Row"/> height.
            /// </summary>
            public int RowMinimalHeight
            {
                get { return PreferencesGrid.minimalWidthOrHeight; }
            }

            /// <summary>
            /// Gets or sets the default <see cref="Cysavan.Net.Ui.Column"/> width.
            /// </summary>
            public int ColumnDefaultWidth
            {
                get { return this._columnDefaultWidth; }
                set { _columnDefaultWidth = value; }
            }

            /// <summary>
            /// Gets the group <see cref="Cysavan.Net.Ui.Row"/> <see cref="Cysavan.Net.Ui.Appearance"/>.
            /// </summary>
            public Appearance GroupRowAppearance
            {
                get { return this._groupRowAppearance; }
            }

            /// <summary>
            /// Gets the even index cell <see cref="Cysavan.Net.Ui.Appearance"/>.
            /// </summary>
            public Appearance EvenRowsAppearance
            {
                get { return this._evenCellAppearance; }
            }

            /// <summary>
            /// Gets the odd index cell <see cref="Cysavan.Net.Ui.Appearance"/>.
            /// </summary>
            public Appearance OddRowsAppearance
            {
                get { return this._oddCellAppearance; }
            }

            /// <summary>
            /// Gets or sets the focused row color.
            /// </summary>
            public Color FocusColor
            {
                get { return this._focusColor; }
                set { this._focusColor = value; }
            }

            /// <summary>
            /// Gets or sets the selection row color.
            /// </summary>
            public Color SelectionColor
            {
                get { return this._selectionColor; }
                set { this._selectionColor = value; }
            }

            /// <summary>
            /// Gets or sets the default grid back color.
            /// </summary>
            /// <value>The grid back color..</value>
            public Color BackColor
            {
                get { return this._backColor; }
                set { this._backColor = value; }
            }

            public Color HotInspectedObjectColor
            {
                get { return this._hotInspectedColor; }
                set { this._hotInspectedColor = value; }
            }
            /// <summary>
            /// Gets or sets the adding data row color.
            /// </summary>
            /// <value>The adding data row color.</value>
            public Color AddingDataRowColor
            {
                get { return this._addingDataRowColor; }
                set { this._addingDataRowColor = value; }
            }

            public Appearance RowSelector
            {
                get { return this._rowSelector; }
            }

            /// <summary>
            /// Gets the default non-group <see cref="Cysavan.Net.Ui.Row"/> height.
            /// </summary>
            public int RowDefaultHeight
            {
                get { return defaultRowHeight; }
            }

            /// <summary>
            /// Gets the default group <see cref="Cysavan.Net.Ui.Row"/> height.
            /// </summary>
            public int GroupRowDefaultHeight
            {
                get { return defaultGroupRowHeight; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether group rows will be expanded when the grid will be shown.
            /// </summary>
            public bool ExpandGroups
            {
                get { return this._expandGroups; }
                set { this._expandGroups = value; }
            }

            /// <summary>
            /// Gets or sets the default value for the <see cref="Cysavan.Net.Ui.Column.Height"/> property when the
            /// <see cref="Cysavan.Net.Ui.Column"/> is moved to a <see cref="Cysavan.Net.Ui.GroupPanel"/> field.
            /// </summary>
            /// <value>The default height of a column on group panel.</value>
            public int ColumnOnGroupPanelDefaultHeight
            {
                get { return this._columnOnGroupPanelDefaultHeight; }
                set { this._columnOnGroupPanelDefaultHeight = value; }
            }

            /// <summary>
            /// Gets the <see cref="Cysavan.Net.Ui.Grid"/> group panel text settings.
            /// </summary>
            public TextSettings GroupPanelTextSettings
            {
                get { return this._groupPanelTextSettings; }
            }

            public int SortLevels
            {
                get
                {
                    return 5;
                }
            }

            public Size EditorPaintValueSize
            {
                get
                {
                    return new Size(defaultGroupRowHeight, 14);
                }
            }
        }

        public static PreferencesGrid Grid
        {
            get { return preferencesGrid; }
        }

        static PreferencesGrid preferencesGrid = new PreferencesGrid();
    }


}
