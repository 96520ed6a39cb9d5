/*
 * An attribute, allowed once per property and exposed as composition metadata, that describes how
 * that property is shown and edited as a parameter: display name, ordering, group, control type,
 * icon, watermark, value bounds, step, required flag and tags. Every value is set once through
 * optional constructor arguments and is then read-only. Group and the explicit ParamRange are not
 * stored; each is built from the stored values when read. None is a shared instance carrying an
 * empty display name and the default placement values.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;

namespace Connecter
{
    [MetadataAttribute, AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DynamicAttributeDescriptor : Attribute, IParameterDescriptor, IOrderable
    {
        public string DisplayName { get; private set; }
        public double OrderingPriority { get; private set; }

        public ParamUIMode UIMode { get; private set; }

        public DynamicAttributeControlType ControlType { get; private set; }

        public int GroupID { get; private set; }
        public string GroupDisplayName { get; private set; }
        public double GroupOrderingPriority { get; private set; }
        public GroupCollapseOptions GroupCollapseOptions { get; private set; }

        public string IconID { get; private set; }

        public string WatermarkText { get; private set; }

        /// <summary>
        /// Each read builds a new GroupDescription from the four group values, so two reads do not
        /// return the same object.
        /// </summary>
        public GroupDescription Group { get { return new GroupDescription(GroupID, GroupDisplayName, GroupOrderingPriority, this.GroupCollapseOptions); } }

        public bool ShowSeparator { get; private set; }

        public object MinValue { get; private set; }
        public object MaxValue { get; private set; }

        public object ValueDisplayModifier { get; private set; }

        public float ValueStep { get; private set; }

        public bool IsRequired { get; private set; }

        public string Tag { get; private set; }

        public string EditConditionAttributeTag { get; private set; }

        ParamRange IParameterDescriptor.ParamRange
        {
            get
            {
                // A range is produced only when both bounds are given: minValue 0 with no maxValue
                // yields null, so a single bound is dropped. The step comes from ValueStep, which
                // defaults to 1.
                return MinValue != null && MaxValue != null
                    ? new ParamRange(MinValue, MaxValue, ValueStep)
                    : null;
            }
        }
        /// <summary>
        /// When omitted, both ordering priorities default to Double.MaxValue and the group ID
        /// defaults to Int32.MinValue. None is built with these same values.
        /// </summary>
        public DynamicAttributeDescriptor(
            string displayName,
            double orderingPriority = Double.MaxValue,
            int groupID = Int32.MinValue,
            string groupDisplayName = null,
            double groupOrderingPriority = Double.MaxValue,
            GroupCollapseOptions groupCollapseOptions = GroupCollapseOptions.NotCollapsable,
            DynamicAttributeControlType controlType = DynamicAttributeControlType.Default,
            string iconID = null,
            string watermarkText = null,
            ParamUIMode paramUIMode = ParamUIMode.Update,
            string tag = null,
            object minValue = null,
            object maxValue = null,
            float valueStep = 1f,
            string editConditionAttributeTag = null,
            bool isRequired = false,
            bool showSeparator = false,
            object valueDisplayModifier = null)
        {
            DisplayName = displayName;
            OrderingPriority = orderingPriority;
            GroupID = groupID;
            GroupOrderingPriority = groupOrderingPriority;
            GroupDisplayName = groupDisplayName;
            GroupCollapseOptions = groupCollapseOptions;
            ControlType = controlType;
            IconID = iconID;
            WatermarkText = watermarkText;
            UIMode = paramUIMode;
            Tag = tag;
            MinValue = minValue;
            MaxValue = maxValue;
            ValueStep = valueStep;
            EditConditionAttributeTag = editConditionAttributeTag;
            IsRequired = isRequired;
            ShowSeparator = showSeparator;
            ValueDisplayModifier = valueDisplayModifier;
            
        }

        /// <summary>
        /// The lookup uses the runtime type of obj and matches public and non-public instance
        /// properties. It returns null when no property has that name and throws
        /// NullReferenceException when obj is null. Reflection throws AmbiguousMatchException when
        /// more than one property matches the name.
        /// </summary>
        public PropertyInfo GetPropertyInfo(object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// The arguments match the constructor defaults except displayName, which is the empty
        /// string. ShowSeparator, ValueStep and ValueDisplayModifier take their defaults of false,
        /// 1 and null.
        /// </summary>
        public static readonly DynamicAttributeDescriptor None = new DynamicAttributeDescriptor(groupOrderingPriority: Double.MaxValue, groupCollapseOptions: GroupCollapseOptions.NotCollapsable, groupDisplayName: null, groupID: Int32.MinValue, displayName: string.Empty, orderingPriority: Double.MaxValue, controlType: DynamicAttributeControlType.Default, iconID: null, watermarkText: null, paramUIMode: ParamUIMode.Update, tag: null, minValue: null, maxValue: null, editConditionAttributeTag: null, isRequired: false);
    }
}
