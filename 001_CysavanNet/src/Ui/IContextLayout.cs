using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The vertical layout of one area of rows: its bounds on the grid and the node drawn at a given y.
    /// </summary>
    public interface IContextLayout
    {
        Rectangle Bounds { get; }

        int BottomVisibleIndex { get; }

        Node HitTest(int y);
    }
}
