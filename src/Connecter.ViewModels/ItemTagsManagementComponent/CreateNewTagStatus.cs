using Connecter.Model.BusinessObjects;
using sybelio;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
  /// <summary>
  /// Indicates the status of creating a new tag.
  /// </summary>
  internal enum CreateNewTagStatus
  {
    /// <summary>
    /// Indicates that the creaton of the new tag was cancelled by the user.
    /// </summary>
    Canceled,

    /// <summary>
    /// Indicates that the creating of the new tag errored.
    /// </summary>
    Errored,

    /// <summary>
    /// Indicates that the tag was created successfully.
    /// </summary>
    Success
  }
}
