namespace sybelio
{
    using System;

    /// <summary>
    /// Represents a numeric range.
    /// </summary>
    public sealed class Range : ValueObject<Range>
    {
        private readonly long mLow;
        private readonly long mHigh;
        private readonly bool mIsSingleValue;

        /// <summary>
        /// Gets the low value.
        /// </summary>
        public long Low
        {
            get { return mLow; }
        }

        /// <summary>
        /// Gets the high value.
        /// </summary>
        public long High
        {
            get { return mHigh; }
        }

        /// <summary>
        /// Gets a value indicating whether this range is a single value or not.
        /// </summary>
        public bool IsSingleValue
        {
            get { return mIsSingleValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class.
        /// </summary>
        /// <param name="singleValue">The single value.</param>
        public Range(long singleValue)
        {
            mLow = mHigh = singleValue;
            mIsSingleValue = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Range" /> class.
        /// </summary>
        /// <param name="low">The low value.</param>
        /// <param name="high">The high value.</param>
        public Range(long low, long high)
        {
            // The bounds are stored as given, so no order between low and high is enforced.
            mLow = low;
            mHigh = high;
            // Equal bounds count as a single value, so Range(3, 3) equals Range(3).
            if (mLow == mHigh)
            {
                mIsSingleValue = true;
            }
        }

        #region Overrides of Object
        public override string ToString()
        {
            // A single value prints as "[3 - 3]", the same as a two-bound range with equal ends.
            return string.Format("[{0} - {1}]", mLow, mHigh);
        }
        #endregion

        #region Overrides of ValueObject<Range>
        protected override bool EqualsCore(Range other)
        {
            if (other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            // Only the bounds are compared. IsSingleValue follows from Low == High, so it always
            // agrees for equal ranges.
            return mLow == other.Low && mHigh == other.High;
        }

        protected override int GetHashCodeCore()
        {
            int hashCode = mLow.GetHashCode();
            hashCode = (hashCode * 397) ^ mHigh.GetHashCode();
            // Mixing in mIsSingleValue keeps equal ranges hashing alike, because it is derived
            // from the bounds.
            hashCode = (hashCode * 397) ^ mIsSingleValue.GetHashCode();
            return hashCode;
        }
        #endregion
    }
}
