/*
 * A view model that carries an overall version control status together with a settable list of
 * status details.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    public interface IContainVersionControlStatusViewModel
    {
        GalleryItemVersionControlStatus VersionControlStatus { get; set; }
        IReadOnlyList<StatusDetails> VersionStatuses { get; set; }
    }
}
