namespace NetGridBasics {
    partial class GridForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            Cysavan.Net.Ui.Header header1 = new Cysavan.Net.Ui.Header();
            Cysavan.Net.Ui.Column column1 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column2 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column3 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column4 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column5 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column6 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column7 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column8 = new Cysavan.Net.Ui.Column();
            Cysavan.Net.Ui.Column column9 = new Cysavan.Net.Ui.Column();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridForm));
            this.gboxPriceFilter = new System.Windows.Forms.GroupBox();
            this.numHighPrice = new System.Windows.Forms.NumericUpDown();
            this.lbl_ToPrice = new System.Windows.Forms.Label();
            this.lbl_FromPrice = new System.Windows.Forms.Label();
            this.numLowPrice = new System.Windows.Forms.NumericUpDown();
            this.grid = new Cysavan.Net.Ui.Grid();
            this.gbsearch = new System.Windows.Forms.GroupBox();
            this.lbl_Value = new System.Windows.Forms.Label();
            this.txt_Search = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.gboxPriceFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numHighPrice)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLowPrice)).BeginInit();
            this.gbsearch.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gboxPriceFilter
            // 
            this.gboxPriceFilter.Controls.Add(this.numHighPrice);
            this.gboxPriceFilter.Controls.Add(this.lbl_ToPrice);
            this.gboxPriceFilter.Controls.Add(this.lbl_FromPrice);
            this.gboxPriceFilter.Controls.Add(this.numLowPrice);
            this.gboxPriceFilter.Location = new System.Drawing.Point(9, 6);
            this.gboxPriceFilter.Name = "gboxPriceFilter";
            this.gboxPriceFilter.Size = new System.Drawing.Size(200, 50);
            this.gboxPriceFilter.TabIndex = 1;
            this.gboxPriceFilter.TabStop = false;
            this.gboxPriceFilter.Text = "Price:";
            // 
            // numHighPrice
            // 
            this.numHighPrice.Increment = new decimal(new int[] { 50, 0, 0, 0 });
            this.numHighPrice.Location = new System.Drawing.Point(142, 22);
            this.numHighPrice.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.numHighPrice.Minimum = new decimal(new int[] { 500, 0, 0, 0 });
            this.numHighPrice.Name = "numHighPrice";
            this.numHighPrice.Size = new System.Drawing.Size(52, 20);
            this.numHighPrice.TabIndex = 3;
            this.numHighPrice.Value = new decimal(new int[] { 500, 0, 0, 0 });
            this.numHighPrice.ValueChanged += new System.EventHandler(this.numHighPrice_ValueChanged);
            // 
            // lbl_ToPrice
            // 
            this.lbl_ToPrice.AutoSize = true;
            this.lbl_ToPrice.Location = new System.Drawing.Point(112, 24);
            this.lbl_ToPrice.Name = "lbl_ToPrice";
            this.lbl_ToPrice.Size = new System.Drawing.Size(23, 13);
            this.lbl_ToPrice.TabIndex = 2;
            this.lbl_ToPrice.Text = "To:";
            // 
            // lbl_FromPrice
            // 
            this.lbl_FromPrice.AutoSize = true;
            this.lbl_FromPrice.Location = new System.Drawing.Point(5, 24);
            this.lbl_FromPrice.Name = "lbl_FromPrice";
            this.lbl_FromPrice.Size = new System.Drawing.Size(33, 13);
            this.lbl_FromPrice.TabIndex = 1;
            this.lbl_FromPrice.Text = "From:";
            // 
            // numLowPrice
            // 
            this.numLowPrice.Increment = new decimal(new int[] { 50, 0, 0, 0 });
            this.numLowPrice.Location = new System.Drawing.Point(50, 22);
            this.numLowPrice.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.numLowPrice.Name = "numLowPrice";
            this.numLowPrice.Size = new System.Drawing.Size(54, 20);
            this.numLowPrice.TabIndex = 0;
            this.numLowPrice.ValueChanged += new System.EventHandler(this.numLowPrice_ValueChanged);
            // 
            // grid
            // 
            this.grid.BackColor = System.Drawing.SystemColors.Window;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.FocusSettings.Color = System.Drawing.Color.FromArgb(10, 51, 153, 255);
            header1.Appearance.ColumnPanel = new Cysavan.Net.Ui.Appearance(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(211, 233, 254), true, System.Drawing.Color.FromArgb(170, 211, 253), Cysavan.Net.Ui.GradientDirection.Vertical);
            header1.Appearance.EvenRows = new Cysavan.Net.Ui.Appearance(System.Drawing.Color.Black, System.Drawing.Color.AliceBlue, true, System.Drawing.Color.FromArgb(214, 234, 254), Cysavan.Net.Ui.GradientDirection.Vertical);
            header1.Appearance.OddRows = new Cysavan.Net.Ui.Appearance(System.Drawing.Color.Black, System.Drawing.Color.AliceBlue, true, System.Drawing.Color.FromArgb(214, 234, 254), Cysavan.Net.Ui.GradientDirection.Vertical);
            column1.Id = "ID";
            column1.Name = "#";
            column1.Width = 30;
            column2.Editable = true;
            column2.Id = "Name";
            column2.Name = "Name:";
            column2.Width = 120;
            column3.Editable = true;
            column3.Id = "Price";
            column3.Name = "Price:";
            column3.Width = 60;
            column4.Editable = true;
            column4.Id = "Quantity";
            column4.Name = "Quantity:";
            column4.Width = 80;
            column5.Id = "Total";
            column5.Name = "Total:";
            column5.Width = 60;
            column6.Editable = true;
            column6.Id = "AddedDate";
            column6.Name = "Added Date:";
            column6.Width = 100;
            column7.Editable = true;
            column7.Id = "IsAvailable";
            column7.Name = "Availability:";
            column7.Width = 110;
            column8.Editable = true;
            column8.Id = "Color";
            column8.Name = "Color:";
            column8.Width = 100;
            column9.Editable = true;
            column9.Id = "Rating";
            column9.Name = "Rating:";
            column9.Width = 130;
            header1.Columns.Add(column1);
            header1.Columns.Add(column2);
            header1.Columns.Add(column3);
            header1.Columns.Add(column4);
            header1.Columns.Add(column5);
            header1.Columns.Add(column6);
            header1.Columns.Add(column7);
            header1.Columns.Add(column8);
            header1.Columns.Add(column9);
            this.grid.Headers.Add(header1);
            this.grid.Highlighting.Interval = System.TimeSpan.Parse("00:00:03");
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "grid";
            this.grid.Selection.Color = System.Drawing.Color.FromArgb(80, 51, 153, 255);
            this.grid.Size = new System.Drawing.Size(820, 247);
            this.grid.TabIndex = 0;
            this.grid.Text = "_grid_";
            // 
            // gbsearch
            // 
            this.gbsearch.Controls.Add(this.lbl_Value);
            this.gbsearch.Controls.Add(this.txt_Search);
            this.gbsearch.Location = new System.Drawing.Point(227, 6);
            this.gbsearch.Name = "gbsearch";
            this.gbsearch.Size = new System.Drawing.Size(153, 50);
            this.gbsearch.TabIndex = 2;
            this.gbsearch.TabStop = false;
            this.gbsearch.Text = "Search:";
            // 
            // lbl_Value
            // 
            this.lbl_Value.AutoSize = true;
            this.lbl_Value.Location = new System.Drawing.Point(12, 22);
            this.lbl_Value.Name = "lbl_Value";
            this.lbl_Value.Size = new System.Drawing.Size(37, 13);
            this.lbl_Value.TabIndex = 1;
            this.lbl_Value.Text = "Value:";
            // 
            // txt_Search
            // 
            this.txt_Search.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_Search.Location = new System.Drawing.Point(67, 19);
            this.txt_Search.Name = "txt_Search";
            this.txt_Search.Size = new System.Drawing.Size(80, 20);
            this.txt_Search.TabIndex = 0;
            this.txt_Search.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txt_Search.TextChanged += new System.EventHandler(this.txt_Search_TextChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gbsearch);
            this.panel1.Controls.Add(this.gboxPriceFilter);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 247);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(820, 62);
            this.panel1.TabIndex = 3;
            // 
            // GridForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(820, 309);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GridForm";
            this.Text = "Cysavan.Net Grid";
            this.gboxPriceFilter.ResumeLayout(false);
            this.gboxPriceFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numHighPrice)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLowPrice)).EndInit();
            this.gbsearch.ResumeLayout(false);
            this.gbsearch.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Cysavan.Net.Ui.Grid grid;
        private System.Windows.Forms.GroupBox gboxPriceFilter;
        private System.Windows.Forms.Label lbl_FromPrice;
        private System.Windows.Forms.NumericUpDown numLowPrice;
        private System.Windows.Forms.NumericUpDown numHighPrice;
        private System.Windows.Forms.Label lbl_ToPrice;
        private System.Windows.Forms.GroupBox gbsearch;
        private System.Windows.Forms.Label lbl_Value;
        private System.Windows.Forms.TextBox txt_Search;
        private System.Windows.Forms.Panel panel1;
    }
}
