/*
 * Named settings are stored as strings in one dictionary, and every read and write goes through
 * DoRead or DoWrite on a shared ReaderWriterLockSlim. Typed getters and setters convert through
 * GetString and SetString using the invariant number format. Get* methods throw
 * ParameterNotFoundException for an unknown name. TryGet* methods check Exists first and return 0,
 * false, an empty string or default(TEnum) instead.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;
using System.Threading;

namespace Connecter
{
    public class ParameterSet
    {
        private readonly ReaderWriterLockSlim mReadWriteLock
            = new ReaderWriterLockSlim();

        /// <summary>
        /// Invariant formatting keeps stored numbers independent of the thread's culture:
        /// SetDouble(name, 1.5) stores "1.5" even where the local decimal separator is a comma, and
        /// GetDouble reads it back the same way.
        /// </summary>
        private readonly IFormatProvider mNumberFormatter
            = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive: "Port" and "port" are
        /// separate entries.
        /// </summary>
        private readonly Dictionary<string, string> mNameValueDictionary
            = new Dictionary<string, string>();

        /// <summary>
        /// Reads the dictionary under the read lock, returning a snapshot copy.
        /// </summary>
        public IReadOnlyList<ParameterEntry> GetParameters()
        {
            IReadOnlyList<ParameterEntry> result = null;
            mReadWriteLock.DoRead(() =>
            {
                // ToArray forces the projection to run inside the read callback; a lazy Select
                // would walk the dictionary after the lock was released.
                result = mNameValueDictionary
                    .Select(kvp => new ParameterEntry(kvp.Key, kvp.Value))
                    .ToArray();
            });
            return result;
        }

        /// <summary>
        /// Exists takes the read lock only for its own lookup; between Exists and a later GetString
        /// another thread may remove the name.
        /// </summary>
        public bool Exists(string name)
        {
            bool found = false;
            mReadWriteLock.DoRead(() => { found = mNameValueDictionary.ContainsKey(name); });
            return found;
        }

        public int GetInt(string name)
        {
            var stringValue = GetString(name);
            // A stored value that is not an integer throws FormatException, and one outside the
            // int range throws OverflowException. For example, "3000000000" fails here but
            // succeeds in GetLong.
            return int.Parse(stringValue, mNumberFormatter);
        }

        public long GetLong(string name)
        {
            var stringValue = GetString(name);
            return long.Parse(stringValue, mNumberFormatter);
        }

        public double GetDouble(string name)
        {
            var stringValue = GetString(name);
            return double.Parse(stringValue, mNumberFormatter);
        }

        public float GetFloat(string name)
        {
            var stringValue = GetString(name);
            return float.Parse(stringValue, mNumberFormatter);
        }

        public bool GetBool(string name)
        {
            var stringValue = GetString(name);
            // bool.Parse accepts "True" and "False" in any letter case, which covers what SetBool
            // writes.
            return bool.Parse(stringValue);
        }

        public string GetString(string name)
        {
            // Initialized because the compiler cannot prove that the lambda assigns it before the
            // return.
            string value = string.Empty;
            mReadWriteLock.DoRead(() =>
            {
                if (!mNameValueDictionary.TryGetValue(name, out value))
                { throw new ParameterNotFoundException("cannot find setting with id: " + name); }
            });
            return value;
        }

        public TEnum GetEnum<TEnum>(string name)
        {
            var stringValue = GetString(name);
            // Enum.Parse is case-sensitive and accepts both member names and numeric strings; an
            // unknown name throws ArgumentException.
            return (TEnum)Enum.Parse(typeof(TEnum), stringValue);
        }

        public int TryGetInt(string name)
        {
            // The TryGet* methods only cover a missing name; a value that is present but malformed
            // still throws from the parse in the matching Get* method.
            if (!Exists(name)) { return 0; }
            return GetInt(name);
        }

        public long TryGetLong(string name)
        {
            if (!Exists(name)) { return 0L; }
            return GetLong(name);
        }

        public double TryGetDouble(string name)
        {
            if (!Exists(name)) { return 0; }
            return GetDouble(name);
        }

        public bool TryGetBool(string name)
        {
            if (!Exists(name)) { return false; }
            return GetBool(name);
        }

        public string TryGetString(string name)
        {
            if (!Exists(name)) { return string.Empty; }
            return GetString(name);
        }

        public TEnum TryGetEnum<TEnum>(string name)
            where TEnum : struct
        {
            if (Exists(name))
            {
                var stringValue = GetString(name);
                TEnum typedValue;
                // Unlike the other TryGet* methods, an unparsable value also falls back to default
                // here. A numeric string such as "42" parses even if no member has that value.
                if (Enum.TryParse<TEnum>(stringValue, out typedValue))
                {
                    return typedValue;
                }
            }
            return default(TEnum);
        }

        public void SetInt(string name, int value)
        {
            var stringValue = value.ToString(mNumberFormatter);
            SetString(name, stringValue);
        }

        public void SetLong(string name, long value)
        {
            var stringValue = value.ToString(mNumberFormatter);
            SetString(name, stringValue);
        }

        public void SetDouble(string name, double value)
        {
            var stringValue = value.ToString(mNumberFormatter);
            SetString(name, stringValue);
        }

        public void SetFloat(string name, float value)
        {
            var stringValue = value.ToString(mNumberFormatter);
            SetString(name, stringValue);
        }

        public void SetBool(string name, bool value)
        {
            // Writes bool.TrueString or bool.FalseString ("True"/"False"), which GetBool and
            // TryGetBool read back.
            var stringValue = value ? bool.TrueString : bool.FalseString;
            SetString(name, stringValue);
        }

        public void SetString(string name, string value)
        {
            mReadWriteLock.DoWrite(() =>
            {
                if (mNameValueDictionary.ContainsKey(name))
                { mNameValueDictionary[name] = value; }
                else 
                //no existing so just add it
                { mNameValueDictionary.Add(name, value); }
            });
        }

        public void Remove(string name)
        {
            mReadWriteLock.DoWrite(() =>
            {
                // Removing a name that is not present does nothing.
                mNameValueDictionary.Remove(name);
            });
        }
    }

    /// <summary>
    /// An immutable name/value pair that GetParameters uses to hand out copies of entries.
    /// </summary>
    public class ParameterEntry
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public ParameterEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
