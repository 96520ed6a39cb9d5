/*
 * Three workspace events describe category changes: a category added under a parent, one named
 * property changed, and a category moved to a new parent. Each identifies categories by GUID
 * strings. Each has a parameterless constructor and public setters beside a constructor that fills
 * every property. Built through the parameterless constructor, every string property stays null
 * until it is set.
 */
namespace Connecter
{
    public sealed class CategoryAddedWorkspaceEvent : IWorkspaceEvent
    {
        public CategoryAddedWorkspaceEvent()
        {
        }

        /// <summary>
        /// Stores the three strings as given; nothing here checks them for null or for GUID format.
        /// </summary>
        public CategoryAddedWorkspaceEvent(string categoryGuid, string parentGuid, string name)
        {
            this.CategoryGuid = categoryGuid;
            this.ParentGuid = parentGuid;
            this.Name = name;
        }

        public string Name { get; set; }

        public string CategoryGuid { get; set; }

        public string ParentGuid { get; set; }
    }

    public sealed class CategoryChangedWorkspaceEvent : IWorkspaceEvent
    {
        public CategoryChangedWorkspaceEvent()
        {
        }

        /// <summary>
        /// Both the property name and its new value are carried as text, so a single event type
        /// covers any category property.
        /// </summary>
        public CategoryChangedWorkspaceEvent(string categoryGuid, string propertyName, string propertyValue)
        {
            this.CategoryGuid = categoryGuid;
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public string CategoryGuid { get; set; }

        public string PropertyName { get; set; }

        public string PropertyValue { get; set; }
    }

    public sealed class CategoryMovedWorkspaceEvent : IWorkspaceEvent
    {
        public CategoryMovedWorkspaceEvent()
        {
        }

        /// <summary>
        /// Carries only the category and its new parent GUID; the shown code does not record the
        /// previous parent.
        /// </summary>
        public CategoryMovedWorkspaceEvent(string categoryGuid, string parentGuid)
        {
            this.CategoryGuid = categoryGuid;
            this.ParentGuid = parentGuid;
        }

        public string CategoryGuid { get; set; }

        public string ParentGuid { get; set; }
    }
}
