/*
 * Wraps an Option value. Its enabled flag is mirrored in IsOptionEnabled, and its Value property,
 * when present, gets its own child attribute from the factory. The flag and the child are set up
 * once in the constructor. UpdateValueCore writes the flag back first and then updates the child.
 */
using System;

namespace Connecter.Views
{
    internal class DynamicAttributeOption : DynamicAttribute
    {
        private string mAttributesGroupName;
        private bool mIsOptionEnabled;

        public DynamicAttribute Attribute { get; private set; }

        public string AttributesGroupName
        {
            get
            {
                return mAttributesGroupName;
            }
            set
            {
                if (string.Equals(mAttributesGroupName, value))
                    return;

                mAttributesGroupName = value;
                OnPropertyChanged("AttributesGroupName");
            }
        }

        public bool IsOptionEnabled
        {
            get
            {
                return mIsOptionEnabled;
            }
            set
            {
                if (mIsOptionEnabled == value)
                    return;

                mIsOptionEnabled = value;
                OnPropertyChanged("IsOptionEnabled");
            }
        }

        public DynamicAttributeOption(AttributesCreationArgs args, DynamicAttributesCreationOptions creationOptions) : base(args)
        {
            // Fields are set directly, so no change notification fires during construction.
            mAttributesGroupName = creationOptions.AttributesGroupName;

            OnOption(option =>
            {
                mIsOptionEnabled = option.IsEnabled;

                // Value is looked up by reflection on the runtime type. Option types without such
                // a property get no child attribute, and Attribute stays null.
                System.Reflection.PropertyInfo propertyInfoValue = option.GetType().GetProperty("Value");
                if (propertyInfoValue != null)
                {
                    Attribute = DynamicAttributeFactory.TryCreateFromDescriptor(DynamicAttributeDescriptor.None, option, propertyInfoValue.Name, creationOptions);
                }
            });
        }

        protected override void UpdateValueCore()
        {
            OnOption(option =>
            {
                option.IsEnabled = IsOptionEnabled;
            });

            // Attribute is null when no child was created, so only the enabled flag is written.
            if (Attribute != null)
            {
                Attribute.UpdateValue();
            }
        }

        private void OnOption(Action<Option> action)
        {
            mAccessor.OnValue(action);
        }
    }

}
