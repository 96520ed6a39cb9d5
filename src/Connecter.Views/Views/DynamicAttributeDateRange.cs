/*
 * Edits a date range as two separate dates and writes them back as one new DateTimeRange. The
 * dates are read once in the constructor; when no range is present, both stay at DateTime's
 * default value. Each setter raises a change notification only when the date really changes.
 * Updates go through a delayed-operation helper, chosen by the control's delay setting.
 */
using System;

namespace Connecter.Views
{
    class DynamicAttributeDateRange : DynamicAttribute
    {
        private readonly DelayedOperationHelper mDelayedOperationHelper;
        private DateTime mFromDate;
        private DateTime mToDate;

        public DateTime FromDate
        {
            get { return mFromDate; }
            set
            {
                if (mFromDate == value) return;
                mFromDate = value;
                OnPropertyChanged("FromDate");
            }
        }

        public DateTime ToDate
        {
            get { return mToDate; }
            set
            {
                if (mToDate == value) return;
                mToDate = value;
                OnPropertyChanged("ToDate");
            }
        }

        public DynamicAttributeDateRange(AttributesCreationArgs args) : base(args)
        {
            DateTimeRange range = mAccessor.GetValue<DateTimeRange>();
            if (range != null)
            {
                FromDate = range.Start;
                ToDate = range.End;
            }

            // The range is built when the operation runs, so it uses the From and To dates current
            // at that moment.
            mDelayedOperationHelper = new DelayedOperationHelper(() => mAccessor.SetValue(new DateTimeRange(FromDate, ToDate)));
        }

        protected override void UpdateValueCore()
        {
            if (Control.UpdateWithDelay)
            {
                mDelayedOperationHelper.StartDelayedOperation();
            }
            else
            {
                mDelayedOperationHelper.StartImmediateOperation();
            }
        }
    }
}
