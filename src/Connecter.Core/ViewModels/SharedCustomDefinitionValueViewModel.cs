/*
 * Edits one value of a shared custom property, either as a new value of a chosen type (add mode)
 * or as an existing value (update mode). The mode depends only on whether an existing value was
 * passed in. The add command is stored for the view, and HasValueChanged compares the edited Value
 * with the stored one.
 */
using System;

using Connecter.Model.BusinessObjects;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    public class SharedCustomDefinitionValueViewModel : BaseViewModel
    {
		public ISharedCustomPropertyValue SharedPropertyValue { get; private set; }

        public Boolean IsInAddMode => !IsInUpdateMode;

	    public Boolean IsInUpdateMode => SharedPropertyValue != null;

	    /// <summary>
	    /// Reads SharedPropertyValue, which stays null in add mode.
	    /// </summary>
	    public Boolean HasValueChanged => !SharedPropertyValue.IsValueEqualTo( Value );

	    private Object mValue;

	    public Object Value
	    {
            get { return mValue; } 
            set
            {
                mValue = value;
                OnPropertyChanged( nameof(Value) );
            }
	    }

	    private SupportedSharedCustomPropertyType mPropertyType;

	    public SupportedSharedCustomPropertyType PropertyType
	    {
			get { return mPropertyType; }
			set
			{
				if (mPropertyType == value) return;
				mPropertyType = value;
				OnPropertyChanged(nameof(PropertyType));
			}
	    }

	    public DelegateCommand AddValueCommand { get; private set; }

        /// <summary>
        /// Chains with a null value, so the other constructor first sets ShortText. The passed type
        /// then replaces it, and Value takes that type's default, raising a Value notification.
        /// </summary>
        public SharedCustomDefinitionValueViewModel(SupportedSharedCustomPropertyType propertyType, DelegateCommand addValueCommand)
            : this(null, addValueCommand)
        {
            mPropertyType = propertyType;
            Value = propertyType.GetDefaultValue();
        }
        
        public SharedCustomDefinitionValueViewModel(ISharedCustomPropertyValue sharedPropertyValue, DelegateCommand addValueCommand)
        {
            mPropertyType = SupportedSharedCustomPropertyType.ShortText;

            var sharedValue = sharedPropertyValue;

            if (sharedValue != null)
            {
                SharedPropertyValue = sharedValue;
                // Type and value come from the existing definition and replace the ShortText
                // default. The fields are set directly, so construction raises no notifications.
                mPropertyType = (SupportedSharedCustomPropertyType)SharedPropertyValue.Definition.PropertyType;
                mValue = SharedPropertyValue.Value;
            }

            AddValueCommand = addValueCommand;
        }
    }
}
