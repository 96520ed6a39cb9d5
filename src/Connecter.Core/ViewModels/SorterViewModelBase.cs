namespace Connecter.ViewModels
{
    ///<summary>
    ///</summary>
    ///<typeparam name="TObj"></typeparam>
    public abstract class SorterViewModelBase<TObj> : BaseViewModel
    {
        private SortMode mSortMode;
        private bool? mValue;
        ///<summary>
        ///Compares
        ///</summary>
        ///<param name="x"></param>
        ///<param name="y"></param>
        ///<returns></returns>
        public abstract int Compare(TObj x, TObj y);

        ///<summary>
        ///Returns a value indicating whether this comparer is the current comparer.
        ///</summary>
        ///<returns></returns>
        protected abstract bool IsCurrentSorter();

        ///<summary>
        ///Updates the comparer provider to make this the current comparer.
        ///</summary>
        protected abstract void MakeCurrentSorter();

        ///<summary>
        ///Returns the sort mode.
        ///</summary>
        public SortMode SortMode
        {
            get { return mSortMode; }
            // The setter is private; SetSortMode is the only path that also keeps Value in step.
            private set
            {
                if (mSortMode == value) return;
                mSortMode = value;
                OnPropertyChanged("SortMode");
                OnSortModeChanged();
            }
        }

        ///<summary>
        ///Virtual
        ///</summary>
        protected virtual void OnSortModeChanged() { }

        ///<summary>
        ///Returns the name of the sorter.
        ///</summary>
        public virtual string DisplayName => "sorter";

        ///<summary>
        ///Gets or sets the current value.
        ///</summary>
        public bool? Value
        {
            get { return mValue; }
            set
            {
                // Null toggles: Ascending goes to Descending, and Descending or None goes to
                // Ascending.
                if (!value.HasValue)
                {
                    if (SortMode == SortMode.Ascending)
                    {
                        Activate(SortMode.Descending);
                    }
                    else
                    {
                        Activate(SortMode.Ascending);
                    }
                }
                else
                {
                    // Only the current sorter honours the requested direction; selecting a
                    // different sorter always starts ascending.
                    if (IsCurrentSorter())
                    {
                        Activate(value.ToSortMode());
                    }
                    else
                    {
                        Activate(SortMode.Ascending);
                    }
                }

            }
        }

        ///<summary>
        ///</summary>
        public bool IsDescending
        {
            get { return SortMode == SortMode.Descending; }
        }

        /// <summary>
        /// Activates the sorter
        /// </summary>
        public void Activate()
        {
            // A sorter with a mode just becomes current again without changing direction.
            if (SortMode == SortMode.None)
            {
                Activate(SortMode.Ascending);
            }
            else
            {
                MakeCurrentSorter();
            }
        }

        ///<summary>
        ///Deactivates the sorter (sets the mSortMode to None)
        ///</summary>
        public void Deactivate()
        {
            // Only the mode changes; which sorter is current is left to MakeCurrentSorter
            // elsewhere.
            SetSortMode(SortMode.None);
        }

        /// <summary>
        /// Activates the sorter, setting the sort mode.
        /// </summary>
        public void Activate(SortMode sortMode)
        {
            // The mode is set first, so MakeCurrentSorter sees the new direction.
            SetSortMode(sortMode);
            MakeCurrentSorter();
        }

        /// <summary>
        ///Sets the sort mode of the sorter (does not affect which sorter is active)
        /// </summary>
        /// <param name="sortMode"></param>
        public void SetSortMode(SortMode sortMode)
        {
            if (sortMode != SortMode)
            {
                SortMode = sortMode;
                // mValue is written directly, so Value stays derived from SortMode and the
                // toggling setter is not re-entered.
                mValue = sortMode.ToNullableBool();
                OnPropertyChanged("Value");
            }
        }
    }
}
