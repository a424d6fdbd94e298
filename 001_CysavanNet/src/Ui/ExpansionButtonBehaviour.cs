namespace Cysavan.Net.Ui
{
    /// <summary>
    /// When expansion buttons are shown. Choose leaves it to a PaintHierarchy handler, which adds or
    /// removes PaintPart.ExpansionButton row by row.
    /// </summary>
    public enum ExpansionButtonBehaviour
    {
        HideWhenNoChildren,
        ShowAlways,
        HideAlways,
        Choose
    }
}
