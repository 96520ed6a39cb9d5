/*
 * Reads and writes Windows registry values. OnKey walks a backslash-separated path from a chosen
 * root and runs a callback on the key it reaches, or a fallback when a step is missing. It then
 * disposes every key it opened. The application setting helpers name values by a ushort number
 * written as invariant decimal text, under the application's key in the current user hive.
 * OpenApplicationRegistryKey supplies that key to both helpers, and the setter creates the key
 * when the open returns null.
 */
using sybelio;
using sybelio.Diagnostics;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace Connecter
{
    public static class WindowsRegistryService
    {
        /// <summary>
        /// Invariant number format, so value names never depend on the user's culture.
        /// </summary>
        private static readonly IFormatProvider mNumberFormatter;

        static WindowsRegistryService()
        {
            mNumberFormatter = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
        }

        /// <summary>
        /// Runs action on the key found at path below root. The key is opened read-only and
        /// disposed once action returns, so action must not keep it. An unsupported root throws
        /// NotSupportedException before any key is opened.
        /// </summary>
        public static void OnKey(RegistryRoot root, string path, Action<RegistryKey> action, Action onKeyNotFound = null)
        {
            List<RegistryKey> keys = GetKeys(root);

            try
            {
                // Empty parts are dropped, so @"\A\\B\" walks A and then B, and an empty path runs
                // action on the root key itself.
                String[] components = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                RegistryKey key = keys.Last();

                // Every opened key is added to keys so the finally block can dispose it. When a
                // step is missing, key becomes null and the walk stops, so onKeyNotFound runs (if
                // given) instead of action.
                for (int i = 0; i < components.Length; ++i)
                {
                    key = key.OpenSubKey(components[i]);
                    if (key == null)
                        break;
                    keys.Add(key);
                }

                if (key != null)
                {
                    action(key);
                }
                else if (onKeyNotFound != null)
                {
                    onKeyNotFound();
                }
            }
            finally
            {
                // Disposes the keys in reverse order, innermost first, including the root keys
                // from GetKeys.
                for (int i = keys.Count - 1; i > -1; i--)
                    keys[i].Dispose();
            }
        }

        /// <summary>
        /// Returns the chain of starting keys, whose last element is where the walk begins. For
        /// LocalMachineSoftware, the Software subkey follows LocalMachine so that both are disposed
        /// by OnKey.
        /// </summary>
        private static List<RegistryKey> GetKeys(RegistryRoot root)
        {
            List<RegistryKey> keys = new List<RegistryKey>();

            switch (root)
            {
                case RegistryRoot.CurrentUser:
                    keys.Add(Registry.CurrentUser);
                    break;
                case RegistryRoot.LocalMachine:
                    keys.Add(Registry.LocalMachine);
                    break;
                case RegistryRoot.LocalMachineSoftware:
                    RegistryKey local_machine = Registry.LocalMachine;
                    RegistryKey software = local_machine.OpenSubKey("Software");
                    keys.Add(local_machine);
                    keys.Add(software);
                    break;
                default:
                    throw new NotSupportedException("RegistryRoot not supported");
            }
            return keys;
        }

        public static string GetApplicationRegistryStringValue(ushort key)
        {
            object value = null;
            // OpenApplicationRegistryKey returns null when the application key does not exist, and
            // the setting is then reported as not found.
            using (var app_settings_key = OpenApplicationRegistryKey(false))
            {
                if (app_settings_key == null)
                    throw new SettingNotFoundException("could not find registry setting with that key " + key);
                // The value name is the key in invariant decimal, e.g. 12 becomes "12". A missing
                // key or value throws SettingNotFoundException, and a non-string value is returned
                // as its ToString text.
                value = app_settings_key.GetValue(key.ToString(mNumberFormatter));
                if (value == null)
                    throw new SettingNotFoundException("could not find registry setting with that key " + key);
            }
            return value.ToString();
        }

        public static void SetApplicationRegistryStringValue(ushort key, string value)
        {
            // If OpenApplicationRegistryKey returns null, CreateSubKey creates the missing path
            // under the current user and opens it writable; the using block disposes whichever key
            // is used.
            using (var app_settings_key = OpenApplicationRegistryKey(writable: true) ?? Registry.CurrentUser.CreateSubKey(@"Software\SybeLio\Connecter"))
            {
                try
                {
                    // Always stored as a registry string, with the name in invariant decimal as in
                    // the getter.
                    app_settings_key.SetValue(key.ToString(mNumberFormatter), value, RegistryValueKind.String);
                }
                catch (Exception x)
                {
                    // Security and access errors are logged and swallowed, so the caller gets no
                    // sign that the write failed; any other exception propagates.
                    if (x is SecurityException || x is UnauthorizedAccessException)
                    {
                        Log.Error("could not write the registry setting, due to security constraints");
                    }
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Opens Software\SybeLio\Connecter under the current user. Returns null if the last key
        /// is absent. If SybeLio is absent, the chained OpenSubKey throws a
        /// NullReferenceException. The caller owns and must dispose the key returned.
        /// </summary>
        public static RegistryKey OpenApplicationRegistryKey(bool writable = false)
        {
            RegistryKey application_key = null;
            try
            {
                // The using blocks dispose the intermediate keys; only the application key, opened
                // writable when asked, leaves the method.
                using (RegistryKey software_key = Registry.CurrentUser.OpenSubKey("Software"))
                using (RegistryKey sybelio_key = software_key.OpenSubKey("SybeLio"))
                {
                    application_key = sybelio_key.OpenSubKey("Connecter", writable);
                }
            }
            catch (SecurityException)
            {
                // Logged and then rethrown to the caller.
                Log.Error("could not open the settings registry key, due to security restrictions");
                throw;
            }
            return application_key;
        }
    }
}
