using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Items
{
    /// <summary>Contains workspace category information for workspace events.</summary>
    public class WorkspaceEventCategoryInfo
    {
        /// <summary>Initializes instance of <see cref="WorkspaceEventCategoryInfo"/> class from a category.</summary>
        /// <param name="tag">The category.</param>
        public static WorkspaceEventCategoryInfo FromTag(TagEntity tag)
        {
            // Only the tag's Guid is copied into the info; none of the tag's other properties are
            // carried.
            return new WorkspaceEventCategoryInfo(tag.Guid);
        }

        /// <summary>Category guid.</summary>
        public string Guid { get; set; }

        /// <summary>Initializes instance of <see cref="WorkspaceEventCategoryInfo"/> class with default values (used when deserializing).</summary>
        public WorkspaceEventCategoryInfo() { }

        /// <summary>Initializes instance of <see cref="WorkspaceEventCategoryInfo"/> class.</summary>
        /// <param name="guid">Category guid.</param>
        public WorkspaceEventCategoryInfo(string guid)
        {
            // The public setter and the parameterless constructor exist so a deserializer can fill
            // the instance.
            Guid = guid;
        }
    }
}
