/*
 * Shows an array-valued attribute as one editable element per array entry. The constructor reads
 * the array through the accessor and wraps each entry in a DynamicAttributeVectorElement that
 * carries its index, the value range and the display modifier. When an element changes, it calls
 * back into the parent. In UpdateOnChange mode the parent then calls UpdateValue, and
 * UpdateValueCore writes a newly built array, either at once or after a delay. When the attribute
 * itself changes, OnAttributeValueChanged copies the accessor's array back into the elements by
 * index, inside the same guard that element-driven updates use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.ViewModels;

namespace Connecter.Views
{
	/// <summary>
	/// Non-generic base that only passes the creation arguments on; the elements live in the
	/// generic class below.
	/// </summary>
	internal abstract class DynamicAttributeVector : DynamicAttribute
	{
		protected DynamicAttributeVector(AttributesCreationArgs args) : base(args) { }
	}

	internal class DynamicAttributeVector<T> : DynamicAttributeVector
	{
		private readonly DelayedOperationHelper mDelayedOperationHelper;

		public IEnumerable<DynamicAttributeVectorElement<T>> Value { get; private set; }

		public DynamicAttributeVector(AttributesCreationArgs args) : base(args)
		{
			// Each entry is cast to T, so an array whose element type does not match T throws
			// InvalidCastException, and a null array throws at vector.Length.
			var vector = mAccessor.GetValue<Array>();
			List<DynamicAttributeVectorElement<T>> vectorElements = new List<DynamicAttributeVectorElement<T>>();
			for (int i = 0; i < vector.Length; i++)
				vectorElements.Add(new DynamicAttributeVectorElement<T>(this, i, (T) vector.GetValue(i), args.ValueRange, args.Descriptor.ValueDisplayModifier));
			Value = vectorElements;

			// The write-back builds a fresh T[] from every element in list order, which is index
			// order because the list was filled by ascending index, so the attribute receives a
			// whole new array.
			mDelayedOperationHelper = new DelayedOperationHelper(() =>
			{
				T[] array = Value.Select(e => e.Value).ToArray();
				mAccessor.SetValue(array);
			});
		}

		protected override void UpdateValueCore()
		{
			// The same write-back action runs in both branches; Control.UpdateWithDelay only
			// decides when it runs.
			if (Control.UpdateWithDelay)
				mDelayedOperationHelper.StartDelayedOperation();
			else
				mDelayedOperationHelper.StartImmediateOperation();
		}

		private void SyncValueWithAttribute()
		{
			var vector = mAccessor.GetValue<Array>();
			for (int i = 0; i < vector.Length; i++)
			{
				// Elements are matched by Index, not by position. Entries past the element count
				// find no element and are skipped, and no elements are ever added or removed here.
				var element = Value.FirstOrDefault(ev => ev.Index == i);
				if (element != null)
					element.Value = (T) vector.GetValue(i);
			}
		}
		/// <summary>
		/// Called from each element's Value setter. Outside UpdateOnChange mode the change only
		/// stays in the elements until UpdateValue is reached some other way.
		/// </summary>
		internal void OnElementValueChanged()
		{
			if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
				mUpdateValueGuard.GuardAndActivate(() => UpdateValue());
		}
		protected override void OnAttributeValueChanged()
		{
			mUpdateValueGuard.GuardAndActivate(
				() =>
				{
					SyncValueWithAttribute();
				});
		}
	}

	/// <summary>
	/// One component of the vector. Its Value setter raises PropertyChanged and then notifies the
	/// parent.
	/// </summary>
	internal class DynamicAttributeVectorElement<T> : BaseViewModel, IContainTitle, IHoldMinAndMaxValues
	{
		private readonly DynamicAttributeVector<T> mParent;
		private T mValue;

		internal int Index { get; private set; }
		public string Title { get; private set; }
		public T Value
		{
			get { return mValue; }
			set
			{
				// Assigning an equal value returns early, so a sync that leaves a component
				// unchanged neither notifies nor reaches the parent.
				if (Equals(mValue, value)) return;
				mValue = value;
				OnPropertyChanged("Value");

				mParent.OnElementValueChanged();
			}
		}

		public float Step { get; private set; }
		public string Format { get; private set; }
		public double ValueDisplayModifier { get; private set; }

		public object MinValue { get; set; }
		public object MaxValue { get; set; }

		public DynamicAttributeVectorElement(DynamicAttributeVector<T> parent, int index, T value, ParamRange valueRange, object valueDisplayModifier)
		{
			mParent = parent;

			Index = index;
			mValue = value;

			Title = GetTitle();

			Step = 0.01f;
			ValueDisplayModifier = 1d;

			if (valueRange != null)
			{
				MinValue = valueRange.MinValue;
				MaxValue = valueRange.MaxValue;
				Step = valueRange.Step;
				// Format follows the step: a step of 1 or 5 gives "0", 0.01f gives "0.00", and 0.1
				// or 0.5 gives "0.000".
				if (Step % 1 == 0)
					Format = "0";
				else if (Step == 0.01f)
					Format = "0.00";
				else
					Format = "0.000";
			}
			else
			{
				// With no range, the step is 0.1 and the limits come from T, read as the generic
				// argument of this class; Format stays null unless a display modifier is given.
				Step = 0.1f;
				ValueHelper.SetMinAndMaxValue(this, GetType().GetGenericArguments().First());
			}

			// A display modifier overrides the format chosen from the range: 1000 gives "0" and
			// 0.5 gives "0.000".
			if (valueDisplayModifier != null)
			{
				ValueDisplayModifier = Convert.ToDouble(valueDisplayModifier);
				if (ValueDisplayModifier % 1 == 0)
					Format = "0";
				else if (ValueDisplayModifier == 0.01f)
					Format = "0.00";
				else
					Format = "0.000";
			}
		}

		private string GetTitle()
		{
			// Indices 0 to 3 are titled X, Y, Z and W; any higher index gets an empty title.
			if (Index == 0)
				return "X";
			if (Index == 1)
				return "Y";
			if (Index == 2)
				return "Z";
			if (Index == 3)
				return "W";
			return string.Empty;
		}
	}
}
