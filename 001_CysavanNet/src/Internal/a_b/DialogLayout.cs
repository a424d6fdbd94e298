using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Internal.a_b
{
	/// <summary>
	/// Lays out a licence dialog: its labels one under another, then an OK button that closes it.
	/// </summary>
	internal static class DialogLayout
	{
		/// <summary>
		/// Labels wrap at 420 pixels. A zero height in MaximumSize leaves the height unlimited.
		/// </summary>
		internal static void Build(Form form, params Label[] labels)
		{
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.TopDown;
			panel.AutoSize = true;
			panel.Dock = DockStyle.Fill;
			panel.Padding = new Padding(12);
			foreach (Label label in labels)
			{
				label.AutoSize = true;
				label.MaximumSize = new Size(420, 0);
				panel.Controls.Add(label);
			}
			Button ok = new Button();
			ok.Text = "OK";
			// On a modal form this result closes the form. As AcceptButton it also answers Enter.
			ok.DialogResult = DialogResult.OK;
			panel.Controls.Add(ok);

			form.Controls.Add(panel);
			form.AcceptButton = ok;
			// The form sizes itself to the panel, and the fixed border keeps the user from
			// resizing it.
			form.AutoSize = true;
			form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterScreen;
		}
	}
}
