#region Using Directives

using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="UpdateShowFilesInSubtagsActionParams" />
    /// </summary>
    internal class UpdateShowFilesInSubtagsActionParams
    {
        #region Properties

        /// <summary>
        /// Gets the Tag
        /// </summary>
        public Tag Tag { get; private set; }

        /// <summary>
        /// Gets the Value
        /// </summary>
        public ShowFilesInSubtagsData Value { get; private set; }

        #endregion

        public UpdateShowFilesInSubtagsActionParams(Tag tag, ShowFilesInSubtagsData value)
        {
            // Both values are fixed at construction. The value is compared with
            // ShowFilesInSubtagsData.Default by Equals, so its equality defines "default".
            this.Tag = tag;
            this.Value = value;
        }
    }
}
