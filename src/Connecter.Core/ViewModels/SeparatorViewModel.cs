/*
 * Menu separator item that is ordered by OrderingPriority and can recompute its visibility from a
 * supplied function when refreshed.
 */
namespace Connecter.ViewModels
{
	using System;

	public class SeparatorViewModel : BaseViewModel, IRefreshableViewModel, IOrderable
	{
		readonly Func<bool> mIsVisibleCalculator;
		bool mIsVisible;

		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if (mIsVisible == value)
				{
					return;
				}

				mIsVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		double mOrderingPriority;

		public double OrderingPriority
		{
			get { return mOrderingPriority; }
			set
			{
				if (mOrderingPriority == value)
				{
					return;
				}

				mOrderingPriority = value;
				OnPropertyChanged("OrderingPriority");
			}
		}

		/// <summary>
		/// With double.MaxValue as its priority, the separator sorts after every lower-priority
		/// item under the ascending OrderableComparer.
		/// </summary>
		public SeparatorViewModel(Func<bool> isVisibleCalculator = null)
			: this(double.MaxValue, isVisibleCalculator)
		{
		}

		public SeparatorViewModel(double orderingPriority, Func<bool> isVisibleCalculator = null)
			: this(true, orderingPriority, isVisibleCalculator)
		{
		}

		/// <summary>
		/// Visibility starts from isVisible, and the calculator, if given, only takes effect on
		/// RefreshProperties.
		/// </summary>
		public SeparatorViewModel(bool isVisible, double orderingPriority, Func<bool> isVisibleCalculator = null)
		{
			mIsVisible = isVisible;
			mOrderingPriority = orderingPriority;
			mIsVisibleCalculator = isVisibleCalculator;
		}

		public void RefreshProperties()
		{
			// Without a calculator, IsVisible keeps the value last set, which starts as true
			// through the shorter constructors.
			if (mIsVisibleCalculator != null)
			{
				IsVisible = mIsVisibleCalculator();
			}
		}
	}
}
