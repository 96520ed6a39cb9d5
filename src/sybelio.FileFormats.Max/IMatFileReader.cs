namespace Sybelio.FileFormats.Max
{
    /// <summary>
    /// Reader of the asset references kept in material library (.mat) files.
    /// </summary>
    public interface IMatFileReader : IAssetsReader
    {
    }
}
