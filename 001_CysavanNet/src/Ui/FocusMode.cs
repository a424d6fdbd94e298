/*
 * Declares FocusMode, an enumeration with two values: Row and Cell.
 */
namespace Cysavan.Net.Ui
{
    public enum FocusMode
    {
        Row,
        Cell
    }
}
