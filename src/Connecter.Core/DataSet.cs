/*
 * Stores named string values and offers typed getters and setters that convert through
 * invariant-culture number formatting, so the stored text does not depend on the current culture.
 * Entries sit in an immutable dictionary: writers take a lock and swap in a new instance, and
 * readers use whichever instance the field holds, without the lock. Get methods throw when a name
 * is missing or its text does not parse. TryGet methods return the caller's default for a missing
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using Connecter;

namespace Connecter
{
    public class DataSet
    {
        /// <summary>
        /// Enumerates the dictionary instance held at the time of the call, so later writes, which
        /// replace the field, do not affect an enumeration already taken.
        /// </summary>
        public IEnumerable<DataSetEntry> Entries
        {
            get { return mNameEntryDictionary.Values; }
        }

        /// <summary>
        /// Taken only by writers; reads never lock.
        /// </summary>
        private readonly object mLock = new object();
        private readonly IFormatProvider mNumberFormatter = CultureInfo.InvariantCulture.NumberFormat;
        /// <summary>
        /// Never changed in place, only replaced, so a reader sees either the old or the new
        /// dictionary.
        /// </summary>
        private ImmutableDictionary<string, DataSetEntry> mNameEntryDictionary;

        public DataSet()
        {
            mNameEntryDictionary = ImmutableDictionary<string, DataSetEntry>.Empty;
        }

        /// <summary>
        /// builder.Add throws ArgumentException for a duplicate name, whereas AddOrReplaceEntry
        /// would replace the existing entry.
        /// </summary>
        public DataSet(IEnumerable<DataSetEntry> entries)
        {
            var builder = ImmutableDictionary.CreateBuilder<string, DataSetEntry>();
            foreach (var entry in entries)
            {
                builder.Add(entry.Name, entry);
            }

            mNameEntryDictionary = builder.ToImmutable();
        }

        public bool Exists(string name)
        {
            return mNameEntryDictionary.ContainsKey(name);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing name, FormatException for non-numeric text and
        /// OverflowException for values out of range such as "3000000000".
        /// </summary>
        public int GetInt(string name)
        {
            string strValue = GetString(name);
            return int.Parse(strValue, mNumberFormatter);
        }

        public long GetLong(string name)
        {
            string strValue = GetString(name);
            return long.Parse(strValue, mNumberFormatter);
        }

        public double GetDouble(string name)
        {
            string strValue = GetString(name);
            // Invariant format, so "1.5" reads as 1.5 under any current culture.
            return double.Parse(strValue, mNumberFormatter);
        }

        public float GetFloat(string name)
        {
            string strValue = GetString(name);
            return float.Parse(strValue, mNumberFormatter);
        }

        public bool GetBool(string name)
        {
            string strValue = GetString(name);
            // bool.Parse ignores case, and the TrueString and FalseString written by SetBool read
            // back unchanged.
            return bool.Parse(strValue);
        }

        public string GetString(string name)
        {
            DataSetEntry foundEntry = null;
            if (!mNameEntryDictionary.TryGetValue(name, out foundEntry))
            {
                throw new KeyNotFoundException(string.Format("cannot find data with name: {0}", name));
            }

            return foundEntry.Value;
        }

        public TEnum GetEnum<TEnum>(string name)
        {
            string strValue = GetString(name);
            // Case-sensitive, and it throws for an unknown name, unlike TryGetEnum.
            return (TEnum)Enum.Parse(typeof(TEnum), strValue);
        }

        /// <summary>
        /// Like the other numeric and bool TryGet methods, this returns the default only for a
        /// missing name; present but malformed text still throws from the Get call.
        /// </summary>
        public int TryGetInt(string name, int defaultInNotFound)
        {
            if (Exists(name))
            {
                return GetInt(name);
            }

            return defaultInNotFound;
        }

        public long TryGetLong(string name, long defaultIfNotFound)
        {
            if (Exists(name))
            {
                return GetLong(name);
            }

            return defaultIfNotFound;
        }

        public double TryGetDouble(string name, double defaultInNotFounds)
        {
            if (Exists(name))
            {
                return GetDouble(name);
            }

            return defaultInNotFounds;
        }

        public bool TryGetBool(string name, bool defaultIfNotFound)
        {
            if (Exists(name))
            {
                return GetBool(name);
            }

            return defaultIfNotFound;
        }

        public string TryGetString(string name, string defaultIfNotFound)
        {
            if (Exists(name))
            {
                return GetString(name);
            }

            return defaultIfNotFound;
        }

        /// <summary>
        /// Unlike the other TryGet methods, this one also returns the default when the text does
        /// not parse (case-sensitive).
        /// </summary>
        public TEnum TryGetEnum<TEnum>(string name, TEnum defaultIfNotFound)
          where TEnum : struct
        {
            if (Exists(name))
            {
                string strValue = GetString(name);
                TEnum val;
                if (Enum.TryParse<TEnum>(strValue, out val))
                {
                    return val;
                }
            }

            return defaultIfNotFound;
        }

        public void SetInt(string name, int value)
        {
            // Uses the same invariant format that the Get methods parse with, so values read back
            // under any culture.
            Set(name, value.ToString(mNumberFormatter));
        }

        public void SetLong(string name, long value)
        {
            Set(name, value.ToString(mNumberFormatter));
        }

        public void SetDouble(string name, double value)
        {
            Set(name, value.ToString(mNumberFormatter));
        }

        public void SetFloat(string name, float value)
        {
            Set(name, value.ToString(mNumberFormatter));
        }

        public void SetBool(string name, bool value)
        {
            Set(name, value ? bool.TrueString : bool.FalseString);
        }

        public void SetString(string name, string value)
        {
            Set(name, value);
        }

        /// <summary>
        /// Every typed setter ends here; any entry with the same name is replaced.
        /// </summary>
        public void Set(string name, string value)
        {
            AddOrReplaceEntry(new DataSetEntry(name, value));
        }

        /// <summary>
        /// Removing an absent name leaves the dictionary unchanged.
        /// </summary>
        public void Remove(string name)
        {
            lock (mLock)
            {
                mNameEntryDictionary = mNameEntryDictionary.Remove(name);
            }
        }

        /// <summary>
        /// ImmutableDictionary.Add throws when the key exists with a different value, and each new
        /// DataSetEntry differs by reference, so the old entry is removed first. Both steps run
        /// under the lock so no other writer interleaves.
        /// </summary>
        public void AddOrReplaceEntry(DataSetEntry entry)
        {
            lock (mLock)
            {
                if (mNameEntryDictionary.ContainsKey(entry.Name))
                {
                    mNameEntryDictionary = mNameEntryDictionary.Remove(entry.Name);
                }

                mNameEntryDictionary = mNameEntryDictionary.Add(entry.Name, entry);
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
                mNameEntryDictionary = mNameEntryDictionary.Clear();
            }
        }
    }

    /// <summary>
    /// Immutable name/value pair whose Name is also its dictionary key. ToString gives, for
    /// example, "Width: 120".
    /// </summary>
    public class DataSetEntry
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public DataSetEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Name, Value);
        }
    }
}
