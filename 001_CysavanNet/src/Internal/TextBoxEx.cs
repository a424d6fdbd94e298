using System.Windows.Forms;

namespace Cysavan.Net.Internal
{
    /// <summary>
    /// The value box of a column filter drop-down: a text box that passes Enter and Esc to its KeyDown
    /// handlers, so that a form's accept or cancel button does not take them first.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Return || keyData == Keys.Escape || base.IsInputKey(keyData);
        }
    }
}
