/*
 * Adds a bindable checked state to the base command view model. IsChecked can be set directly,
 * which notifies listeners and calls the OnIsCheckedChanged hook. It can also be recomputed from
 * an optional calculator each time the base RefreshProperties runs. Every constructor chains into
 * the last one, which passes everything except the checked calculator on to the base class.
 */
using System;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public class CheckBoxViewModelCommand : ViewModelCommand
    {
        /// <summary>
        /// Null when the two-argument constructor is used; IsChecked then changes only through its
        /// setter.
        /// </summary>
        private readonly Func<Boolean> mIsCheckedCalculator;

        private Boolean mIsChecked;

        public Boolean IsChecked
        {
            get { return mIsChecked; }
            set
            {
                if (mIsChecked == value) return;
                mIsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                // Runs only when the value really changes, after listeners have already been told
                // about the new value.
                OnIsCheckedChanged();
            }
        }

        protected virtual void OnIsCheckedChanged()
        {

        }

        public CheckBoxViewModelCommand( [NotNull] String title, [NotNull] Action commandAction, Boolean initialIsEnabled = true)
            : this( title, commandAction, null, null, initialIsEnabled )
        {
        }

        public CheckBoxViewModelCommand([NotNull] String title, [NotNull] Action commandAction, [NotNull] Func<Boolean> isCheckedCalculator, Boolean initialIsEnabled = true)
            : this( title, commandAction, isCheckedCalculator, null, initialIsEnabled )
        {
        }

        /// <summary>
        /// Uses the default ordering priority of Double.MaxValue and no title calculator.
        /// </summary>
        public CheckBoxViewModelCommand([NotNull] String title, [NotNull] Action commandAction, [NotNull] Func<Boolean> isCheckedCalculator, [CanBeNull] Func<Boolean> isEnabledCalculator, Boolean initialIsEnabled = true)
            : this(title, commandAction, isCheckedCalculator, isEnabledCalculator, null, initialIsEnabled, Double.MaxValue )
        {
        }

        public CheckBoxViewModelCommand([NotNull] String title, [NotNull] Action commandAction, [NotNull] Func<Boolean> isCheckedCalculator, [CanBeNull] Func<Boolean> isEnabledCalculator, [CanBeNull] Func<String> titleCalculator, Boolean initialIsEnabled, Double orderingPriority)
            : base( title, commandAction, isEnabledCalculator, titleCalculator, initialIsEnabled, orderingPriority)
        {
            mIsCheckedCalculator = isCheckedCalculator;
        }
        
        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            if (mIsCheckedCalculator != null)
            {
                // Writes the field rather than the property, so OnIsCheckedChanged is not called
                // and the IsChecked notification fires even when the value is unchanged.
                mIsChecked = mIsCheckedCalculator();
                OnPropertyChanged( nameof(IsChecked) );
            }
        }
    }
}
