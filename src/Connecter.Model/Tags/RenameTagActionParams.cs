#region Using Directives

using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="RenameTagActionParams" />
    /// </summary>
    internal class RenameTagActionParams
    {
        #region Properties

        /// <summary>
        /// Gets the Tag
        /// </summary>
        public Tag Tag { get; private set; }

        /// <summary>
        /// Gets the NewName
        /// </summary>
        public string NewName { get; private set; }

        #endregion

        public RenameTagActionParams(Tag tag, string newName)
        {
            // Both values are fixed at construction. The name is forwarded as given, with no
            // trimming or validation.
            this.Tag = tag;
            this.NewName = newName;
        }
    }
}
