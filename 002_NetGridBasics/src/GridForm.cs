using System;
using System.Windows.Forms;
using System.Drawing;
using Cysavan.Net.Ui;
using Cysavan.Net.Editors;
using NetGridBasics.Editors;
using NetGridBasics.Formats;
using Cysavan.Net.Formats;

namespace NetGridBasics {
        
    public partial class GridForm : Form
    {

        //
        // Summary:
        //     Create Grid control and its model.
        public GridForm() {
            InitializeComponent();
        
            // The first header is the one built in InitializeComponent. Its columns are looked up
            // by their Id, which must match the Product property names.
            Header header = grid.Headers[0];
            header["Price"].Editor = new Cysavan.Net.Editors.UpDownNumericEditor();
            header["Quantity"].Editor = new PlusMinusEditor();            
            header["IsAvailable"].Editor = new IconBoolEditor();
            header["IsAvailable"].Format = new Cysavan.Net.Formats.EmptyFormat();
            header["Color"].Editor = new BulletEditor();
            header["Rating"].Editor = new RatingEditor();
            header["Total"].Format = new MyCustomFormat();
            // The filter is kept in a field so the price controls can call NotifyUpdate and make
            // it run again.
            priceFilter = new Filter(FilterMethod);         
            grid.Filter = priceFilter;           
            grid.PaintCell += grid_PaintCell;  
          
            foreach (var product in Product.GetProductsFromXML()) {
                grid.Rows.Add(product);
            }
            // Fixed row and column indexes need at least seven rows in the data; fewer rows make
            // these lines fail. Column 1 is Name, 3 Quantity, 7 Color and 8 Rating.
            grid.Rows[3][1].Highlight(TimeSpan.FromSeconds(3), Color.DodgerBlue);
            grid.Rows[4][3].Highlight(TimeSpan.FromSeconds(3), Color.Pink);
            grid.Rows[5][7].Highlight(TimeSpan.FromSeconds(3), Color.Green);
            grid.Rows[6][8].Highlight(TimeSpan.FromSeconds(3), Color.Black);
        }

        private readonly Filter priceFilter;

        //
        // Summary:
        //     Filter method condition to return the rows withing price range
        private bool FilterMethod(Row row) {
            // The unboxing cast needs the Price value to be a double, as Product declares it.
            double price = (double)row["Price"].Value;

            // Both bounds are inclusive. Returning true hides the row: with a range of 0 to 500, a
            // price of 600 is hidden and 500 is kept.
            if (price >= (double)numLowPrice.Value && price <= (double)numHighPrice.Value) {
                return false;
            }
            return true;
        }

        //
        // Summary:
        //     Filter method condition to give the background highlight for rows having the searched value as per cell values. 
        private void grid_PaintCell(object sender, PaintCellEventArgs e) {
            Cell cell = e.Cell;
            // Exact, case-sensitive match against the displayed text. For Total this is the
            // formatted text, such as "12.34 H". An empty search highlights nothing.
            if (!string.IsNullOrEmpty(txt_Search.Text) && Equals(cell.Text, txt_Search.Text)) {
                // Blends a translucent dark blue (alpha 100) over both gradient ends so the row
                // style still shows through.
                e.Appearance.BackColor = PaintHelper.AlphaBlend(e.Appearance.BackColor, Color.FromArgb(100, Color.DarkBlue));
                e.Appearance.GradientEndBackColor = PaintHelper.AlphaBlend(e.Appearance.GradientEndBackColor, Color.FromArgb(100, Color.DarkBlue));
            }
        }

        //
        // Summary:
        //     Updating the rows on minimum price change.
        private void numLowPrice_ValueChanged(object sender, EventArgs e) {
            priceFilter.NotifyUpdate();
        }

        //
        // Summary:
        //     Updating the rows on maximum price change.
        private void numHighPrice_ValueChanged(object sender, EventArgs e) {
            priceFilter.NotifyUpdate();
        }

        //
        // Summary:
        //     Resetting the previous hightlighted values by calling Invalidate.
        private void txt_Search_TextChanged(object sender, EventArgs e) {
            // A repaint makes PaintCell test every visible cell again, which adds new matches and
            // clears old ones.
            grid.Invalidate();
        }
    }
}
