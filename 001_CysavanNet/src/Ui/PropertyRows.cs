namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Appearances set on single rows, by row key.
    /// </summary>
    public class PropertyRows : PropertyContainer<Appearance>
    {
    }
}
