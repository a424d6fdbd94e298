namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Appearances set on single cells, by cell key.
    /// </summary>
    public class PropertyAppearance : PropertyContainer<Appearance>
    {
    }
}
