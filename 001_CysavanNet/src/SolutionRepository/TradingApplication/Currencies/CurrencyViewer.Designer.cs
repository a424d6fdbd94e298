namespace Cysavan.Net.SolutionRepository.TradingApplication.Currencies
{
    partial class CurrencyViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Cysavan.Net.Ui.Grid grid;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grid = new Cysavan.Net.Ui.Grid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbHighlighting = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.BackColor = System.Drawing.SystemColors.Window;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 33);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(636, 292);
            this.grid.TabIndex = 0;
            this.grid.Text = "grid1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cbHighlighting);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(636, 33);
            this.panel1.TabIndex = 1;
            // 
            // cbHighlighting
            // 
            this.cbHighlighting.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbHighlighting.BackgroundImage = global::Cysavan.Net.SolutionRepository.TradingApplication.Properties.Resources.table_refresh;
            this.cbHighlighting.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.cbHighlighting.Checked = true;
            this.cbHighlighting.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbHighlighting.Location = new System.Drawing.Point(3, 4);
            this.cbHighlighting.Name = "cbHighlighting";
            this.cbHighlighting.Size = new System.Drawing.Size(23, 23);
            this.cbHighlighting.TabIndex = 4;
            this.cbHighlighting.UseVisualStyleBackColor = true;
            this.cbHighlighting.CheckedChanged += new System.EventHandler(this.cbHighlighting_CheckedChanged);
            // 
            // CurrencyViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Controls.Add(this.panel1);
            this.Name = "CurrencyViewer";
            this.Size = new System.Drawing.Size(636, 325);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox cbHighlighting;
    }
}
