/*
 * This typed attribute row holds a value of T that an editor control binds to, along with bounds,
 * step, display format and display modifier for numeric editors. Construction reads the first
 * value through the accessor. It then takes bounds, step and format from the ParamRange, or from
 * defaults when there is none, and a descriptor display modifier can override the format. Setting
 * Value either writes it to the accessor (UpdateOnChange) or only refreshes dependents. Writes go
 * through a DelayedOperationHelper, delayed or immediate as Control.UpdateWithDelay says. Accessor
 * notifications pull the value back, and both directions run under the same mUpdateValueGuard.
 */
using Connecter.UndoRedo;
using System;
using System.Linq;

namespace Connecter.Views
{
    internal class DynamicAttribute<T> : DynamicAttribute, IHoldMinAndMaxValues
    {
        private readonly DelayedOperationHelper mDelayedOperationHelper;
        private T mValue;
        private object mMinValue;
        private object mMaxValue;
        private float mStep;
        private string mFormat;
        /// <summary>
        /// Stays 1 unless the descriptor supplies a ValueDisplayModifier.
        /// </summary>
        private double mValueDisplayModifier = 1;
        private string mAttributesGroupName;


        public DynamicAttribute(AttributesCreationArgs args)
            : base(args)
        {
            mValue = GetValueFromProperty();
            mAttributesGroupName = args.AttributesGroupName;

            // ForCustomProperties always passes a null range, so custom-property rows take the
            // else branch.
            if (args.ValueRange != null)
            {
                mStep = args.ValueRange.Step;

                if (ControlType == DynamicAttributeControlType.MultiColoredSlider)
                {
                    mMinValue = Convert.ToDouble(args.ValueRange.MinValue); //MultiColoredSlider accepts only slider values, but the attribute descriptors don't
                    mMaxValue = Convert.ToDouble(args.ValueRange.MaxValue); //Converting in case the min and max values are defined as an invalid primitive type
                }
                else
                {
                    mMinValue = args.ValueRange.MinValue;
                    mMaxValue = args.ValueRange.MaxValue;
                }

                // The format follows the step. A whole step such as 1 or 0 gives "0". A step
                // exactly equal to 0.01f gives "0.00". Anything else, for example 0.5 (0.5 % 1 is
                // 0.5) or 0.05, gives "0.000".
                if (mStep % 1 == 0)
                {
                    Format = "0";
                }
                else if (mStep == 0.01f)
                {
                    Format = "0.00";
                }
                else
                {
                    Format = "0.000";
                }
            }
            else
            {
                // Without a range the step defaults to 0.1. Format is left null here unless the
                // display modifier below sets it.
                mStep = 0.1f;

                // This reads the generic arguments of the runtime type. For a non-generic subclass
                // such as DynamicAttributeColor the list is empty, so type is null and neither
                // bound is set.
                var type = GetType().GetGenericArguments().FirstOrDefault();

                if (type != null)
                {
                    if (ControlType != DynamicAttributeControlType.MultiColoredSlider)
                    {
                        // Passes this row, as IHoldMinAndMaxValues, to ValueHelper together with T
                        // so that MinValue and MaxValue are filled for that type.
                        ValueHelper.SetMinAndMaxValue(this, type);
                    }
                    else
                    {
                        // A slider with no range runs from 0 to 1.
                        mMinValue = 0d;
                        mMaxValue = 1d;
                    }
                }
            }

            if (args.Descriptor != null)
            {
                if (args.Descriptor.ValueDisplayModifier != null)
                {
                    // The modifier's format replaces the one derived from the step. For example, a
                    // modifier of 100 gives "0" and 2.5 gives "0.000".
                    mValueDisplayModifier = Convert.ToDouble(args.Descriptor.ValueDisplayModifier);

                    if (mValueDisplayModifier % 1 == 0)
                    {
                        Format = "0";
                    }
                    else if (mValueDisplayModifier == 0.01f)
                    {
                        Format = "0.00";
                    }
                    else
                    {
                        Format = "0.000";
                    }
                }
            }

            // The value is taken when the operation runs, not when it is scheduled, so a delayed
            // write carries the latest Value.
            mDelayedOperationHelper = new DelayedOperationHelper(() =>
            {
                mAccessor.SetValue(GetValueForPropertyUpdate());
            });
        }

        public T Value
        {
            get { return mValue; }
            set
            {
                // Values are compared with object.Equals. Assigning an equal value raises no
                // notification and triggers no write or dependent refresh.
                if (Equals(mValue, value))
                    return;

                mValue = value;
                OnPropertyChanged("Value");
                OnValueChanged();
            }
        }

        /// <summary>
        /// A string counts as set only when it is non-empty, a class or interface value only when
        /// it is non-null, and any other value type always counts as set.
        /// </summary>
        internal override bool IsValueSetInUIControl
        {
            get
            {
                var type = GetType().GetGenericArguments().First();

                if (type == typeof(string))
                {
                    if (Value == null)
                        return false;

                    return Value.ToString().IsNotNullOrEmpty();
                }

                if (type.IsInterface || type.IsClass)
                {
                    return Value != null;
                }

                return true;
            }
        }

        /// <summary>
        /// With UpdateOnChange every edit is written at once and dependents are refreshed inside
        /// UpdateValue. In any other mode nothing is written, and only dependents are refreshed.
        /// </summary>
        private void OnValueChanged()
        {
            if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
                mUpdateValueGuard.GuardAndActivate(() => { UpdateValue(); });
            else
                UpdateDependentAttributes();
        }

        protected override void UpdateValueCore()
        {
            // Both calls run the same write action; the flag only decides whether it waits.
            if (Control.UpdateWithDelay)
            {
                mDelayedOperationHelper.StartDelayedOperation();
            }
            else
            {
                mDelayedOperationHelper.StartImmediateOperation();
            }
        }

        /// <summary>
        /// Only a bool attribute affects its dependents: each one is enabled exactly while Value is
        /// true. The cast through object is needed because T is not known to be bool at compile
        /// time.
        /// </summary>
        protected override void UpdateDependentAttbiute(DynamicAttribute attribute)
        {
            if (GetType().GenericTypeArguments.First() == typeof(bool))
            {
                attribute.IsEnabled = (bool)(object)Value;
            }
        }

        protected void SyncValueWithAttribute()
        {
            Value = GetValueFromProperty();
        }

        /// <summary>
        /// The value read back from the accessor goes through the Value setter, so bindings and
        /// dependents see it, and it runs under the same guard that wraps the UpdateOnChange write.
        /// </summary>
        protected override void OnAttributeValueChanged()
        {
            mUpdateValueGuard.GuardAndActivate(() => {
                SyncValueWithAttribute();
            });
        }

        /// <summary>
        /// Subclasses can override this to convert the accessor's value into T.
        /// </summary>
        protected virtual T GetValueFromProperty()
        {
            return mAccessor.GetValue<T>();
        }
        /// <summary>
        /// Subclasses can override this to convert Value back to what the accessor expects before a
        /// write.
        /// </summary>
        protected virtual object GetValueForPropertyUpdate()
        {
            return Value;
        }

        /// <summary>
        /// The bounds are boxed because their type varies: double for MultiColoredSlider, otherwise
        /// whatever the range or ValueHelper provides.
        /// </summary>
        public object MinValue
        {
            get { return mMinValue; }
            set
            {
                mMinValue = value;
                OnPropertyChanged("MinValue");
            }
        }

        public object MaxValue
        {
            get { return mMaxValue; }
            set
            {
                mMaxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

        public float Step
        {
            get { return mStep; }
            set
            {
                mStep = value;
                OnPropertyChanged("Step");
            }
        }

        public string Format
        {
            get { return mFormat; }
            set
            {
                mFormat = value;
                OnPropertyChanged("Format");
            }
        }

        /// <summary>
        /// Changing the modifier after construction does not recompute Format.
        /// </summary>
        public double ValueDisplayModifier
        {
            get { return mValueDisplayModifier; }
            set
            {
                if (mValueDisplayModifier == value)
                    return;

                mValueDisplayModifier = value;
                OnPropertyChanged("ValueDisplayModifier");
            }
        }


        public string AttributesGroupName
        {
            get { return mAttributesGroupName; }
            set
            {
                if (string.Equals(mAttributesGroupName, value))
                    return;

                mAttributesGroupName = value;
                OnPropertyChanged("AttributesGroupName");
            }
        }
    }
}
