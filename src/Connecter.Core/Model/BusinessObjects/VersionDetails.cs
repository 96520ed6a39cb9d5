using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <inheritdoc/>
    /// <summary>
    /// Details of a single version.
    /// </summary>
    public class VersionDetails : IVersionDetails, IRevisionDetails
    {
        /// <summary>
        /// Gets filename for version review
        /// </summary>
        /// <param name="itemFileName">Curr file name of the item</param>
        /// <param name="versionNumber">Selected version number</param>
        /// <returns>File name for version review ({curr}_v({number])).</returns>
        public static FileName GetVersionReviewFileName(FileName itemFileName, int versionNumber)
        {
            // The version number fills the "_v{0}" pattern. For example, version 3 appends "_v3"
            // to the item's file name. VersionEntity.GetReviewFileName goes through this same
            // method, so both types name review files the same way.
            return itemFileName.AppendToName("_v{0}", versionNumber);
        }

        /// <summary>
        /// Version ID. Must be unique within the version chain.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Unique guid of version.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// Item the version belongs to
        /// </summary>
        public long ItemID { get; set; }
        /// <summary>
        /// Version number. Version number gets updated on adding new version or new variant.
        /// Numbering starts with at least 1.
        /// </summary>
        public int VersionNumber { get; set; }
        /// <summary>
        /// Hash of the revision.
        /// </summary>
        public SHA256Hash Hash { get; set; }
        /// <summary>
        /// Defines statuses assigned to the particular version
        /// </summary>
        public IEnumerable<Status> Statuses { get; set; }

        /// <summary>
        /// This is an explicit interface member, so it is only visible through IRevisionDetails. A
        /// VersionDetails always reports the root folder as its storage location.
        /// </summary>
        StorageLocation IRevisionDetails.StorageLocation { get { return StorageLocation.RootFolder; } }

        /// <summary>
        /// A VersionDetails always reports itself as a Version revision, whatever values it holds.
        /// </summary>
        RevisionType IRevisionDetails.RevisionType { get { return RevisionType.Version; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public VersionDetails()
        {
            // Statuses starts empty so that the status helpers below can enumerate it at once. The
            // other constructor stores whatever sequence it is given, and that may be null.
            this.Statuses = Enumerable.Empty<Status>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"><see cref="ID"/></param>
        /// <param name="guid"><see cref="Guid"/></param>
        /// <param name="itemID"><see cref="ItemID"/></param>
        /// <param name="versionNumber"><see cref="VersionNumber"/></param>
        /// <param name="hash"><see cref="Hash"/></param>
        /// <param name="statuses"><see cref="Statuses"/></param>
        public VersionDetails(long id, Guid guid, long itemID, int versionNumber, SHA256Hash hash, IEnumerable<Status> statuses)
        {
            ID = id;
            Guid = guid;
            ItemID = itemID;
            VersionNumber = versionNumber;
            Hash = hash;
            Statuses = statuses;
        }

        /// <summary>
        /// Updates set of statuses. If status is .none it will be removed from status list.
        /// </summary>
        public void UpdateStatuses(Status status)
        {
            // A status that is none means "clear this workflow", not "set a none value". Either
            // branch finds its target by workflow, not by status name.
            if (status.IsNotNone)
            {
                UpdateStatus(status);
            }
            else
            {
                // When no status from that workflow is present, nothing changes and Statuses keeps
                // the same instance.
                TryRemoveStatus(status);
            }
        }

        /// <summary>
        /// Cheks wether revisions are the same one (correctly implements IEquatable).
        /// </summary>
        /// <param name="other">Revision to compare to.</param>
        /// <returns>True if is the same one.</returns>
        public bool IsSameRevisionAs(IRevisionDetails other)
        {
            // Only another VersionDetails can match. A VersionEntity, or any other
            // IRevisionDetails with the same ID, compares as different.
            var otherVersion = other as VersionDetails;
            if (otherVersion == null)
            {
                return false;
            }

            // Identity is the ID alone. Guid, VersionNumber and Hash are not compared.
            return (otherVersion.ID == ID);
        }

        /// <summary>
        /// Removes first status by workflow name.
        /// </summary>
        /// <param name="workflowName">Name of workflow to remove status by.</param>
        /// <returns>Null if not removed, removed status if removed. The client can put it into version control system later to send it to notification server about removal of it.</returns>
        public Status RemoveStatusForWorkflow(string workflowName)
        {
            // Only the first status from that workflow is removed. Any further statuses from the
            // same workflow stay in place.
            var foundStatus = Statuses.FirstOrDefault(s=>s.IsFromWorkflowWithName(workflowName));
            if(foundStatus != null)
            {
                // A new list replaces the sequence instead of changing it in place, so any
                // sequence that was passed in or shared elsewhere is left untouched. Note that
                // this stores a List, while the helpers below store arrays.
                var list = Statuses.ToList();
                list.Remove(foundStatus);
                Statuses = list;
            }
            return foundStatus;
        }

        /// <summary>
        /// Implements filename for the version review
        /// </summary>
        /// <param name="itemFileName">Curr file name of the item</param>
        /// <returns>File name for version review</returns>
        public FileName GetReviewFileName(FileName itemFileName)
        {
            // The review name depends only on the item file name and VersionNumber.
            return GetVersionReviewFileName(itemFileName, VersionNumber);
        }

        private void UpdateStatus(Status status)
        {
            var list = Statuses.ToList();
            // Each workflow keeps at most one status. The old one is dropped and the new one is
            // added at the end, so an updated workflow moves to the end of the order.
            var found = list.FirstOrDefault(s => s.IsFromSameWorkflowAs(status));
            if (found != null)
            {
                list.Remove(found);
            }
            list.Add(status);
            // This is stored as a fresh array, so any sequence a caller passed in earlier is never
            // changed.
            Statuses = list.ToArray();
        }

        private void TryRemoveStatus(Status status)
        {
            var list = Statuses.ToList();
            // A workflow match is enough to remove. The name of the none status passed in does not
            // matter.
            var found = list.FirstOrDefault(s => s.IsFromSameWorkflowAs(status));
            if (found != null)
            {
                list.Remove(found);
                // Statuses is only reassigned when something was actually removed.
                Statuses = list.ToArray();
            }
        }
    }
}
