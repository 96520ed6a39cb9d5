/*
 * Keeps the set of file extensions chosen for an item type and raises ExtensionsChanged after
 * every add or remove call. Because the extensions live in a HashSet, duplicates collapse into one
 * entry. The single-argument constructor starts from every extension the item type knows.
 */
using Connecter.IO;
using Connecter.Model;
using sybelio;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Connecter
{
    public class FileFormatsSetting
    {        
        private readonly HashSet<FileExtension> mExtensions = new HashSet<FileExtension>();
        
        public ItemType ItemType { get; private set; }

        public IEnumerable<FileExtension> Extensions
        {
            get { return mExtensions; }
        }

        public FileFormatsSetting(ItemType itemType)
            : this(itemType, itemType.AllExtensions)
        {
        }

        public FileFormatsSetting(ItemType itemType, IEnumerable<FileExtension> extensions)
        {
            ItemType = itemType;
            // Copying into a new HashSet drops duplicates in the incoming sequence, and later
            // edits do not touch the caller's collection.
            mExtensions = new HashSet<FileExtension>(extensions);
        }

        public void AddExtension(FileExtension extension)
        {
            mExtensions.Add(extension);
            // The event fires even when the extension was already present, because the result of
            // Add is not checked.
            RaiseExtensionsChagned();
        }

        public void AddExtensions(IEnumerable<FileExtension> extensions)
        {
            mExtensions.AddRange(extensions);
            // A batch call raises a single event however many extensions it adds, including none.
            RaiseExtensionsChagned();
        }

        public void RemoveExtension(FileExtension extension)
        {
            mExtensions.Remove(extension);
            // The event is raised even when the extension was not in the set.
            RaiseExtensionsChagned();
        }

        public event EventHandler ExtensionsChanged;
        
        private void RaiseExtensionsChagned()
        {
            // With no subscribers the null-conditional call does nothing.
            ExtensionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }    
}
