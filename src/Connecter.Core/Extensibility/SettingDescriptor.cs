/*
 * Describes one editable setting as a reflected property on a target object, together with a
 * display name, a description and an ordering priority exposed through IOrderable.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Connecter.Extensibility
{
    public sealed class SettingDescriptor : IOrderable
    {
        public String DisplayName { get; private set; }
        public String Description { get; private set; }
        public Object TargetObject { get; private set; }
        public PropertyInfo PropertyInfo { get; private set; }
        public Double OrderingPriority { get; private set; }

        /// <summary>
        /// When orderingPriority is omitted it is 0.0. No argument is checked, so a null target or
        /// property is stored as given.
        /// </summary>
        public SettingDescriptor(String displayName, String description, Object targetObj, PropertyInfo propertyInfo, Double orderingPriority = 0.0)
        {
            DisplayName = displayName;
            Description = description;
            TargetObject = targetObj;
            PropertyInfo = propertyInfo;
            OrderingPriority = orderingPriority;
        }
    }
}
