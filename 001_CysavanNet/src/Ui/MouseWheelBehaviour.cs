/*
 * Lists four wheel behaviours; Scroll is the zero, default value.
 */
namespace Cysavan.Net.Ui
{
    public enum MouseWheelBehaviour
    {
        Scroll,
        MoveFocus,
        MoveFocusAndSelection,
        None
    }
}
