/*
 * Keeps a fixed, ordered list of file-format settings, each with its own activation flag, and
 * derives the extensions that are switched on. One constructor makes one setting per item type
 * except Unknown, all marked active. The other takes any sequence of settings and copies it into
 * an ImmutableArray. EnumerateActiveExtensions is lazy, while GetActiveExtensions takes an array
 * snapshot.
 */
using Connecter.IO;
using Connecter.Model;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter
{
    public class FileFormatsSettingWithActivationList : IEnumerable<FileFormatsSettingWithActivation>
    {
        public IReadOnlyList<FileFormatsSettingWithActivation> Settings
        {
            get { return mSettings; }
        }

        public FileFormatsSettingWithActivationList(IItemTypeSystem itemTypeSystem) : 
        this(itemTypeSystem.ItemTypes.Where(t => t.TypeID != ItemTypeID.Unknown).Select(t => new FileFormatsSettingWithActivation(t, true)).ToList()) { }

        private readonly ImmutableArray<FileFormatsSettingWithActivation> mSettings = ImmutableArray<FileFormatsSettingWithActivation>.Empty;

        public FileFormatsSettingWithActivationList(IEnumerable<FileFormatsSettingWithActivation> settings)
        {
            mSettings = settings.ToImmutableArray();
        }

        public IEnumerable<FileExtension> EnumerateActiveExtensions()
        {
            // An extension counts only when both the setting and its item type are active.
            // Extensions from all such settings are concatenated with duplicates kept.
            return mSettings.Where(s => s.IsActive && s.ItemType.IsActive).SelectMany(f => f.Extensions);
        }

        public IEnumerable<FileExtension> GetActiveExtensions()
        {
            return EnumerateActiveExtensions().ToArray();
        }

        public IEnumerator<FileFormatsSettingWithActivation> GetEnumerator()
        {
            // The cast is needed because ImmutableArray's own GetEnumerator returns a struct
            // enumerator, not IEnumerator<T>.
            return ((IEnumerable<FileFormatsSettingWithActivation>)mSettings).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<FileFormatsSettingWithActivation>)mSettings).GetEnumerator();
        }
    }
}
