using System;

namespace Connecter.Model
{
    /// <summary>
    /// Groups nested Begin/Commit pairs into one change: the outermost Begin reports the start and
    /// the outermost Commit reports the end. BeginRevertingState marks the next change as a revert
    /// to the given state, which is handed to the commit callback and then forgotten.
    /// </summary>
    internal class AtomicChangeHelper
    {
        private readonly Action<bool> mOnChangeStarted;
        private readonly Action<bool, ICurrentStateServiceAtomicState> mOnChangeCommitted;
        private readonly object mLock = new object();
        private int mDepth;
        private bool mIsRevertingState;
        private ICurrentStateServiceAtomicState mStateToRevertTo;

        public AtomicChangeHelper(Action<bool> onChangeStarted, Action<bool, ICurrentStateServiceAtomicState> onChangeCommitted)
        {
            mOnChangeStarted = onChangeStarted;
            mOnChangeCommitted = onChangeCommitted;
        }

        public bool IsChanging
        {
            get { lock (mLock) return mDepth > 0; }
        }

        public void BeginRevertingState(ICurrentStateServiceAtomicState state)
        {
            lock (mLock)
            {
                mIsRevertingState = true;
                mStateToRevertTo = state;
            }
        }

        public void Begin()
        {
            bool isOutermost;
            bool isReverting;

            lock (mLock)
            {
                isOutermost = mDepth == 0;
                mDepth++;
                isReverting = mIsRevertingState;
            }

            if (isOutermost)
                mOnChangeStarted(isReverting);
        }

        /// <summary>
        /// A Commit without a matching Begin throws.
        /// </summary>
        public void Commit()
        {
            bool isOutermost;
            bool isReverting;
            ICurrentStateServiceAtomicState stateToRevertTo;

            lock (mLock)
            {
                if (mDepth == 0)
                    throw new InvalidOperationException("Commit called without a matching Begin");

                mDepth--;
                isOutermost = mDepth == 0;
                isReverting = mIsRevertingState;
                stateToRevertTo = mStateToRevertTo;

                if (isOutermost)
                {
                    mIsRevertingState = false;
                    mStateToRevertTo = null;
                }
            }

            if (isOutermost)
                mOnChangeCommitted(isReverting, stateToRevertTo);
        }
    }
}
