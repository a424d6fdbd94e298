/*
 * A window whose only content is a docked Inspector. Inspect passes the object straight to that
 * Inspector.
 */
using System.Windows.Forms;

namespace Cysavan.Net.Diagnostics
{
	/// <summary>
	/// A window hosting an <see cref="Inspector"/>.
	/// </summary>
	public class InspectorForm : Form
	{
		private Inspector inspector;

		public InspectorForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the fields of an object.
		/// </summary>
		public void Inspect(object value)
		{
			this.inspector.Inspect(value);
		}

		private void InitializeComponent()
		{
			this.inspector = new Cysavan.Net.Diagnostics.Inspector();
			this.SuspendLayout();
			// 
			// inspector
			// 
			this.inspector.Dock = System.Windows.Forms.DockStyle.Fill;
			this.inspector.Name = "inspector";
			// 
			// InspectorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(460, 300);
			this.Controls.Add(this.inspector);
			this.Name = "InspectorForm";
			this.Text = "Inspector";
			this.ResumeLayout(false);
		}
	}
}
