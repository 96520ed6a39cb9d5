/*
 * A path message listing item references to isolate in a view. It can be built from items, and it
 * keeps its references' file paths current when files or directories are renamed. It compares
 * equal to another isolate-view message holding the same references in the same order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.InterUserMessaging
{
    public class IsolateViewMessage : IConnecterPathMessage, IInterUserAppMessage, IEquatable<IInterUserAppMessage>
    {
        #region Utility

        public static IsolateViewMessage FromItems(IReadOnlyList<IBaseItem> items)
        {
            var itemReferences = items.Select(i => IsolateViewItemReference.FromItem(i)).ToArray();
            return new IsolateViewMessage(itemReferences);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Fixed per class. As a public getter it is written to JSON, where the converter reads it
        /// back to choose this class.
        /// </summary>
        public ConnecterPathMessageType Type => ConnecterPathMessageType.IsolateViewMessage;
        public IsolateViewItemReference[] Items { get; set; }

        #endregion


        #region Constructors

        public IsolateViewMessage() {}

        public IsolateViewMessage(IsolateViewItemReference[] items)
        {
            Items = items;
        }

        #endregion


        #region IConnecterPathMessage Members

        /// <summary>
        /// Only references that carry a path are touched. Every exact match is replaced, and the
        /// result is true if at least one changed.
        /// </summary>
        public bool UpdateFilePath(FilePath oldFilePath, FilePath newFilePath)
        {
            var isUpdate = false;
            foreach (var item in Items)
            {
                if (item.Path.IsNotNullOrEmpty() && item.Path == oldFilePath)
                {
                    item.Path = newFilePath;
                    isUpdate = true;
                }
            }

            return isUpdate;
        }

        public bool UpdateDirectoryPath(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            var isUpdate = false;
            foreach (var item in Items)
            {
                // Rewrites every path reference that IsContainedInDirectory places under
                // oldDirectoryPath; ID-only references are left alone.
                if (item.Path.IsNotNullOrEmpty() && item.Path.IsContainedInDirectory(oldDirectoryPath, true))
                {
                    item.Path = item.Path.ReplaceDirectory(oldDirectoryPath, newDirectoryPath);
                    isUpdate = true;
                }
            }

            return isUpdate;
        }

        #endregion


        #region IEquatable<IInterUserAppMessage> Members

        public bool Equals(IInterUserAppMessage other)
        {
            if (!(other is IsolateViewMessage isolateViewMessage))
                return false;

            if (Items == null)
                return isolateViewMessage.Items == null;
            else
                return Items.SequenceEqual(isolateViewMessage.Items);
        }

        #endregion
    }
}
