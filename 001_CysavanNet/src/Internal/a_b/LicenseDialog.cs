using System.Windows.Forms;

namespace Cysavan.Net.Internal.a_b
{
	/// <summary>
	/// Tells that no valid licence was found, in the two messages it is given.
	/// </summary>
	internal sealed class LicenseDialog : Form
	{
		private readonly Label message1 = new Label();
		private readonly Label message2 = new Label();

		public LicenseDialog()
		{
			DialogLayout.Build(this, this.message1, this.message2);
		}

		public string Message1
		{
			get { return this.message1.Text; }
			set { this.message1.Text = value; }
		}

		public string Message2
		{
			get { return this.message2.Text; }
			set { this.message2.Text = value; }
		}
	}
}
