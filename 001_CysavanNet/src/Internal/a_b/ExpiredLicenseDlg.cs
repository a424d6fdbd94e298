using System.Windows.Forms;

namespace Cysavan.Net.Internal.a_b
{
	/// <summary>
	/// Tells that the licence has expired, in the message it is given under the title it is given.
	/// </summary>
	internal sealed class ExpiredLicenseDlg : Form
	{
		private readonly Label message = new Label();

		public ExpiredLicenseDlg()
		{
			DialogLayout.Build(this, this.message);
		}

		public string Message
		{
			get { return this.message.Text; }
			set { this.message.Text = value; }
		}
	}
}
