/*
 * Edits a StatusEnumValue attribute and mirrors its Color. The Value setter copies the color when
 * the value is non-null and, in UpdateOnChange mode, pushes the value through the guard.
 * UpdateValueCore writes GetValueForPropertyUpdate either now or after a delay. Change
 * notifications from the accessor re-read the value inside the guard.
 */
using System.Windows.Media;
using Connecter.Model.BusinessObjects;

namespace Connecter.Views
{
	internal class DynamicAttributesStatusSelector : DynamicAttribute
	{
		private readonly DelayedOperationHelper mDelayedOperationHelper;
		private StatusEnumValue mValue;
		private Color mColor;

		public StatusEnumValue Value
		{
			get { return mValue; }
			set
			{
				if (mValue == value) return;
				mValue = value;
				OnPropertyChanged("Value");
				// Setting null keeps the previous Color.
				if (mValue != null)
					Color = mValue.Color;

				if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
					mUpdateValueGuard.GuardAndActivate(() => UpdateValue());
			}
		}

		public Color Color
		{
			get { return mColor; }
			set
			{
				if (mColor == value)
					return;
				mColor = value;
				OnPropertyChanged("Color");
			}
		}

		public DynamicAttributesStatusSelector(AttributesCreationArgs args) : base(args)
		{
			mValue = mAccessor.GetValue<StatusEnumValue>();
			if (mValue != null)
				mColor = mValue.Color;

			// GetValueForPropertyUpdate is called only when the helper runs the action, so an
			// override changes what is written.
			mDelayedOperationHelper = new DelayedOperationHelper(() => mAccessor.SetValue(GetValueForPropertyUpdate()));
		}

		protected override void UpdateValueCore()
		{
			if (Control.UpdateWithDelay)
				mDelayedOperationHelper.StartDelayedOperation();
			else
				mDelayedOperationHelper.StartImmediateOperation();
		}
		protected void SyncValueWithAttribute()
		{
			Value = mAccessor.GetValue<StatusEnumValue>();
		}
		protected override void OnAttributeValueChanged()
		{
			mUpdateValueGuard.GuardAndActivate(
				() => SyncValueWithAttribute());
		}
		/// <summary>
		/// Virtual hook; the base version writes Value unchanged.
		/// </summary>
		protected virtual object GetValueForPropertyUpdate()
		{
			return Value;
		}
	}
}
