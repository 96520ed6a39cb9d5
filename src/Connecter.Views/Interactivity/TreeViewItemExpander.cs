/*
 * Expands a tree view item after a delay: Start runs a dispatcher timer, and its first tick sets
 * the item's IsExpanded, unless Stop runs first. Both the tick and Stop halt the timer, unhook it
 * and discard it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Connecter.Interactivity
{
    internal class TreeViewItemExpander
    {
        #region Constants & Enums

        /// <summary>
        /// This is the delay between Start and expansion; the item expands only if Stop is not
        /// called within it.
        /// </summary>
        private const double ExpandTimerDelayInSeconds = 0.7;

        #endregion

        #region Members

        private DispatcherTimer mExpandTimer;
        public readonly TreeViewItem Item;

        #endregion

        #region Constructors

        public TreeViewItemExpander (TreeViewItem item)
        {
            Item = item;

            mExpandTimer = new DispatcherTimer();
            mExpandTimer.Interval = TimeSpan.FromSeconds(ExpandTimerDelayInSeconds);
            mExpandTimer.Tick += OnExpandTimerTickEventHandler;
        }

        #endregion

        #region Public Methods

        public void Start ()
        {
            if(mExpandTimer != null)
            {
                mExpandTimer.IsEnabled = true;
                mExpandTimer.Start();
            }
        }

        public void Stop ()
        {
            if(mExpandTimer != null)
            {
                mExpandTimer.Stop();
                mExpandTimer.Tick -= OnExpandTimerTickEventHandler;
                // Dropping the timer makes the expander single-use, so later Start calls see null
                // and do nothing.
                mExpandTimer = null;
            }
        }

        #endregion

        #region Private Methods

        private void OnExpandTimerTickEventHandler (object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again and re-expanding the item every
            // 0.7 seconds.
            Stop();
            Item.IsExpanded = true;
        }

        #endregion
    }
}
