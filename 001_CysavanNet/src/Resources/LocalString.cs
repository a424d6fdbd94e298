namespace Cysavan.Net.Resources
{
    /// <summary>
    /// Localized strings of the library. Grid.Impl.Painting.cs aliases this type (LS); the library keeps its
    /// texts in the classes that use them, so it holds none.
    /// </summary>
    internal static class LocalString
    {
    }
}
