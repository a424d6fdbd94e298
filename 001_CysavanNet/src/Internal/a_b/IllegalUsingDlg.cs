using System.Windows.Forms;

namespace Cysavan.Net.Internal.a_b
{
	/// <summary>
	/// Tells that another computer uses the same licence: that computer, the licence and its key.
	/// </summary>
	internal sealed class IllegalUsingDlg : Form
	{
		private readonly Label host = new Label();
		private readonly Label license = new Label();
		private readonly Label key = new Label();

		public IllegalUsingDlg()
		{
			DialogLayout.Build(this, this.host, this.license, this.key);
		}

		public string Host
		{
			get { return this.host.Text; }
			set { this.host.Text = value; }
		}

		public string License
		{
			get { return this.license.Text; }
			set { this.license.Text = value; }
		}

		public string Key
		{
			get { return this.key.Text; }
			set { this.key.Text = value; }
		}
	}
}
