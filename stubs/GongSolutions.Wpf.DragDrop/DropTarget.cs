// Stand-in for GongSolutions.Wpf.DragDrop's drop-target side: IDropTarget, IDropInfo and
// DragDrop.DefaultDropHandler, written from the caller in 020 (LightboxViewModel, which handles
// DragOver/Drop itself, reads Data and InsertIndex, sets Effects, and hands DragOver on to the
// default handler when the dragged thumbnail may be reordered).
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Handles drags over and drops onto a target (usually a view model).
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called while the data is dragged over the target; sets dropInfo.Effects.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Called when the data is dropped onto the target.
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// What is dragged, where it would land, and the effect the target allows.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged data (the dragged item itself when one item is dragged).
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The collection the target shows (the ItemsSource of the target control), or null.
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// The index in the target collection the data would be inserted at.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// The effect the target allows; None refuses the drop.
        /// </summary>
        DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        private static readonly IDropTarget mDefaultDropHandler = new DefaultDropHandler();

        /// <summary>
        /// The handler used where a target has none of its own: it moves the dragged item
        /// within (or into) the target collection.
        /// </summary>
        public static IDropTarget DefaultDropHandler
        {
            get { return mDefaultDropHandler; }
        }
    }

    /// <summary>
    /// Moves the dragged item to the insert index of the target collection.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = CanAcceptData(dropInfo) ? DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
                return;

            var list = (IList)dropInfo.TargetCollection;
            var insertIndex = dropInfo.InsertIndex;
            var oldIndex = list.IndexOf(dropInfo.Data);
            if (oldIndex >= 0)
            {
                list.RemoveAt(oldIndex);
                // The item left a place before the insert point, so the point moves up by one.
                if (oldIndex < insertIndex)
                    insertIndex--;
            }

            if (insertIndex < 0 || insertIndex > list.Count)
                insertIndex = list.Count;
            list.Insert(insertIndex, dropInfo.Data);
        }

        /// <summary>
        /// Data is accepted when the target shows a changeable list.
        /// </summary>
        protected static bool CanAcceptData(IDropInfo dropInfo)
        {
            var list = dropInfo.TargetCollection as IList;
            return dropInfo.Data != null && list != null && !list.IsReadOnly && !list.IsFixedSize;
        }
    }
}
