/*
 * Read-only preview data: its name, the asset and its name, and its source.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
  internal interface IPreviewInfo
  {
    string Name { get; }
    string AssetName { get; }
    IBaseItem Asset { get; }
    PreviewSource PreviewSource { get; }
  }
}
