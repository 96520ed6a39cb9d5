namespace Connecter.Extensibility
{
    using System.Reflection;

    /// <summary>
    /// Setting descriptor
    /// </summary>
    public sealed class SettingDescriptor : IOrderable
    {
        /// <summary>
        /// Setting name to be displayed on the UI
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Description to be displayed on the UI
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Target object that will be used when changing setting value
        /// </summary>
        public object TargetObject { get; private set; }

        /// <summary>
        /// Property info that will be used when changing settng value
        /// </summary>
        public PropertyInfo PropertyInfo { get; private set; }

        /// <summary>
        /// Setting ordering priority
        /// </summary>
        public double OrderingPriority { get; private set; }

        /// <summary>
        /// Creates new insatnce of <see cref="SettingDescriptor"/>
        /// </summary>
        /// <param name="displayName">Setting name to be displayed</param>
        /// <param name="description">Setting description</param>
        /// <param name="targetObj">Target object</param>
        /// <param name="propertyInfo">Property info</param>
        /// <param name="orderingPriority">Ordering priority</param>
        public SettingDescriptor(string displayName, string description, object targetObj, PropertyInfo propertyInfo, double orderingPriority = 0)
        {
            DisplayName = displayName;
            Description = description;
            // The value is changed through PropertyInfo on TargetObject, so the property must
            // belong to that object's type.
            TargetObject = targetObj;
            PropertyInfo = propertyInfo;
            // All values are fixed at construction since the setters are private. Priority
            // defaults to 0, while tool plugins default to double.MaxValue.
            OrderingPriority = orderingPriority;
        }
    }
}
