using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Enables select an item from the tree based on matching vs the name, as the user types
    /// </summary>
    internal class TreeViewKeyboardInputSearchHelper<TWrappedObject>
    {
        /// <summary>
        /// Keys pressed this many milliseconds or more after the newest key are dropped from the
        /// search string, so a pause starts a new prefix.
        /// </summary>
        private const int ResetInterval = 500; // milliseconds

        private readonly Func<TreeNodeBaseViewModel<TWrappedObject>, string> mNameSelector;
        private readonly Func<TreeNodeBaseViewModel<TWrappedObject>> mGetSelectedItem;
        private readonly Func<IEnumerable<TreeNodeBaseViewModel<TWrappedObject>>> mGetItems;

        private int mSearchedItemIndex;
        private string mLastSearchString;
        readonly List<KeyPress> mPressedKeys;

        #region Constructor

        public TreeViewKeyboardInputSearchHelper(Func<TreeNodeBaseViewModel<TWrappedObject>, string> nameSelector, Func<IEnumerable<TreeNodeBaseViewModel<TWrappedObject>>> getItems, Func<TreeNodeBaseViewModel<TWrappedObject>> getSelectedItem)
        {
            mGetItems = getItems;
            mNameSelector = nameSelector;
            mGetSelectedItem = getSelectedItem;

            mPressedKeys = new List<KeyPress>();
        }

        #endregion // Constructor

        #region Public methods

        /// <summary>
        /// Returns the node to select for a letter or digit key, or null when the key is ignored,
        /// nothing matches, the match is already selected, or an exception is logged.
        /// </summary>
        public TreeNodeBaseViewModel<TWrappedObject> Search(KeyEventArgs e)
        {
            try
            {
                // Ignore if Control, Alt or Windows key is also pressed
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                    return null;

                Key keyPressed = e.Key;
                int keyPressTimestamp = e.Timestamp;

                // Only A-Z and the top-row digits reach the search; NumPad keys are filtered out
                // here even though GetNextSearchString strips a "NumPad" prefix.
                if ((keyPressed >= Key.A && keyPressed <= Key.Z) || (keyPressed >= Key.D0 && keyPressed <= Key.D9))
                {
                    string newSearchString = GetNextSearchString(keyPressed, keyPressTimestamp);

                    // Check if the user is incrementing the key combination (e.g. pressing A twice moves to the second item with A)
                    if (string.Equals(mLastSearchString, newSearchString))
                    {
                        // Search for next combination that continue with the same letter
                        mSearchedItemIndex++;
                    }
                    else
                    {
                        // Search for the first match
                        mSearchedItemIndex = 0;
                    }

                    IEnumerable<TreeNodeBaseViewModel<TWrappedObject>> items = mGetItems();
                    var allVisibleItems = new List<TreeNodeBaseViewModel<TWrappedObject>>();
                    GetAllVisibleItems(items, ref allVisibleItems);
                    // Names are lower-cased to match the lower-cased search string; StartsWith
                    // here is culture-sensitive.
                    List<TreeNodeBaseViewModel<TWrappedObject>> matches = allVisibleItems.Where(i => mNameSelector(i).ToLowerInvariant().StartsWith(newSearchString)).ToList();

                    if (matches.Count > 0)
                    {
                        // If the selected item is selected and has a match, then search the next one
                        TreeNodeBaseViewModel<TWrappedObject> selectedItem = mGetSelectedItem();
                        // When the current selection already matches, the cycle continues from the
                        // item after it, overriding the increment above.
                        if (selectedItem != null && matches.Contains(selectedItem))
                        {
                            mSearchedItemIndex = matches.IndexOf(selectedItem) + 1;
                        }
                        else
                        {
                            // There isn't a selected item or the selected item it's not match then
                            // Search for the closest match
                            int index = allVisibleItems.IndexOf(selectedItem);
                            // If the selection is not in the visible list (null or collapsed
                            // away), the index from the increment/reset above is kept.
                            if (index != -1)
                            {
                                // Only items below the selection are searched, so typing jumps
                                // forward in tree order rather than back to the top.
                                List<TreeNodeBaseViewModel<TWrappedObject>> subItems = allVisibleItems.GetRange(index + 1, allVisibleItems.Count - index - 1); // From selected index to the last one
                                TreeNodeBaseViewModel<TWrappedObject> closestMatch =
                                    subItems.FirstOrDefault(i => mNameSelector(i).ToLowerInvariant().StartsWith(newSearchString));
                                if (closestMatch != null)
                                {
                                    mSearchedItemIndex = matches.IndexOf(closestMatch);
                                }
                                else
                                {
                                    mSearchedItemIndex = 0;
                                }
                            }
                        }

                        // Index OutOfRange
                        if (mSearchedItemIndex > matches.Count - 1)
                            mSearchedItemIndex = 0;

                        // Wraps to the first match once the cycle passes the last one; e.g. three
                        // matches and index 3 gives index 0.
                        TreeNodeBaseViewModel<TWrappedObject> nextMatch = matches.ElementAtOrDefault(mSearchedItemIndex);
                        // Returning early skips the update of mLastSearchString below, so it is
                        // only stored when no new item is returned.
                        if (nextMatch != null && !nextMatch.IsSelected)
                            return nextMatch;
                    }

                    mLastSearchString = newSearchString;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error searching with a key press");
            }
            return null;
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Flattens the tree depth-first in display order; children of collapsed nodes are skipped
        /// and expanded children are sorted by name.
        /// </summary>
        private void GetAllVisibleItems(IEnumerable<TreeNodeBaseViewModel<TWrappedObject>> nodes, ref List<TreeNodeBaseViewModel<TWrappedObject>> output)
        {
            foreach (TreeNodeBaseViewModel<TWrappedObject> node in nodes)
            {
                output.Add(node);
                if (node.IsExpanded)
                {
                    GetAllVisibleItems(node.Children.OrderBy(i => mNameSelector(i)), ref output);
                }
            }
        }

        /// <summary>
        /// Builds the lower-cased prefix from the most recent keys, newest first in mPressedKeys,
        /// stopping at the first key older than ResetInterval.
        /// </summary>
        string GetNextSearchString(Key nextKey, int keyTimestamp)
        {
            var newKeyPress = new KeyPress(nextKey.ToString(), keyTimestamp);

            // Fix key. F.e: D1 -> 1, D2 -> 2, NumPad1 -> 1, NumPad2 -> 2
            if (newKeyPress.Key.Length == 2) // D + n
            {
                newKeyPress.Key = newKeyPress.Key.Replace("D", "");
            }
            else if (newKeyPress.Key.StartsWith("NumPad"))
            {
                newKeyPress.Key = newKeyPress.Key.Replace("NumPad", "");
            }

            // Newest key goes to index 0; the list is capped at five entries so the prefix is at
            // most five characters.
            mPressedKeys.Insert(0, newKeyPress);
            if (mPressedKeys.Count > 5) // Num pad has 10 keys, keyboard has 26, so 5 is enough
                mPressedKeys.RemoveRange(5, mPressedKeys.Count - 5);

            var builder = new StringBuilder();
            for (int i = 0; i < mPressedKeys.Count; i++)
            {
                int keysDiff = Math.Abs(mPressedKeys[0].Timestamp - mPressedKeys[i].Timestamp);
                // Check if hte previous keys pressed are made within a reasonable ammount timeframe
                if (keysDiff >= ResetInterval) break;
                // Prepending restores typing order; e.g. keys c, a, t within 500 ms give "cat".
                builder.Insert(0, mPressedKeys[i].Key);
                // Support for search when repeatedly pressing the same key. F.e. pressing A,A,A -> A
                if (mPressedKeys.Count > 1 && mPressedKeys[0].Key == mPressedKeys[1].Key
                    && mPressedKeys.TakeWhile(k => Math.Abs(mPressedKeys[0].Timestamp - k.Timestamp) < ResetInterval).All(k => k.Key == mPressedKeys[0].Key))
                    break;
            }

            return builder.ToString().ToLowerInvariant();
        }
        
        #endregion
    }
}
