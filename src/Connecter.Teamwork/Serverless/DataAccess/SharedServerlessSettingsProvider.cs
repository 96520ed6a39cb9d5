using sybelio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Connecter.IO;
using System.Data.Entity;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// <see cref="ISettingsProvider"/> for serverless workspace that stores settings in a single EntityFramework database instance.
    /// </summary>
    internal class SharedServerlessSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Service for workspace metadata operations.
        /// </summary>
        private readonly IWorkspaceMetadataDatabaseService mService;

        /// <summary>
        /// Number format provider.
        /// </summary>
        private readonly IFormatProvider mNumberFormatter;

        /// <summary>
        /// Lock for read and write.
        /// </summary>
        private readonly ReaderWriterLockSlim mReadWriteLock;

        /// <summary>
        /// ID of the shared section.
        /// </summary>
	    public readonly string mSectionID;

        /// <summary>
        /// Path to workspace that holds shared settings.
        /// </summary>
	    public readonly DirectoryPath mWorkspaceDirectoryPath;

        /// <summary>
        /// Event fired when setting is changed
        /// </summary>
        public event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Initializes new instance of <see cref="SharedServerlessSettingsProvider"/> class.
        /// </summary>
        /// <param name="service">Service for workspace metadata operations.</param>
        /// <param name="workspaceDirectoryPath">Shared workspace directory path.</param>
        /// <param name="sectionID">Shared settings section ID.</param>
        public SharedServerlessSettingsProvider(IWorkspaceMetadataDatabaseService service, DirectoryPath workspaceDirectoryPath, string sectionID)
        {
            mService = service;
            mWorkspaceDirectoryPath = workspaceDirectoryPath;
            mSectionID = sectionID;
            // Recursion is allowed because the Try methods call Exists and then a Get method, each
            // taking the lock again, and a setting-changed handler may call back into this
            // provider.
            mReadWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            // The invariant number format keeps stored values the same on every machine sharing
            // the workspace; for example 1.5 is always written as "1.5", never "1,5".
            mNumberFormatter = CultureInfo.InvariantCulture.NumberFormat;
        }

        /// <summary>
        /// Determines if setting with specified key exists <see cref="ISettingsProvider" />.
        /// </summary>
        /// <param name="settingkey">Key to search for.</param>
        /// <returns>True if exists, otherwise false.</returns>
	    public bool Exists(ushort settingkey)
	    {
		    return ExecuteQuery(settings =>
		    {
			    return settings.Any(s => s.SettingKey == settingkey);
		    });
	    }

        /// <summary>
        /// Gets boolean value with specified setting key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>Bookean value of setting.</returns>
        public bool GetBoolValue(ushort settingkey)
        {
            string value = GetStringValue(settingkey);
            // Throws if the stored text is not "True" or "False", compared without regard to case.
            return Boolean.Parse(value);
        }

        /// <summary>
        /// Gets double value with specified setting key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>Double value of setting.</returns>
	    public double GetDoubleValue(ushort settingkey)
	    {
		    string value = GetStringValue(settingkey);
            return Double.Parse(value, mNumberFormatter);
	    }

        /// <summary>
        /// Gets enumeration value with specified setting key.
        /// </summary>
        /// <typeparam name="TEnum">Type of enumeration expected.</typeparam>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>Enumeration value of setting.</returns>
        public TEnum GetEnumValue<TEnum>(ushort settingkey)
        {
            string value = GetStringValue(settingkey);
            // Enum names are matched with case taken into account; unknown text throws.
            return (TEnum)Enum.Parse(typeof(TEnum), value);
        }

        /// <summary>
        /// Gets integer value with specified setting key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>Integer value of setting.</returns>
	    public int GetIntValue(ushort settingkey)
	    {
		    string value = GetStringValue(settingkey);
            return Int32.Parse(value, mNumberFormatter);
	    }

        /// <summary>
        /// Gets long value with specified setting key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>Long value of setting.</returns>
	    public long GetLongValue(ushort settingkey)
	    {
		    string value = GetStringValue(settingkey);
            return Int64.Parse(value, mNumberFormatter);
	    }

        /// <summary>
        /// Gets string value with specified setting key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>String value of setting.</returns>
	    public string GetStringValue(ushort settingkey)
	    {
		    // Every query is limited to this provider's section, so the same key can hold
		    // different values in other sections.
		    var setting = ExecuteQuery(settings =>
		    {
			    return settings.FirstOrDefault(s => s.SettingKey == settingkey);
		    });
		    if (setting == null)
		    {
                throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
            }
		    return setting.Value;
        }

        /// <summary>
        /// Tries to get boolean value with the specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="defaultIfNotFound">Value default if setting does not exist.</param>
        /// <returns>Boolean value of setting or default.</returns>
        public bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound = false)
	    {
		    // Exists and the following read are separate queries, so a setting deleted in between
		    // makes the Get method throw.
		    if (!Exists(settingkey)) { return defaultIfNotFound; }
		    return GetBoolValue(settingkey);
        }

        /// <summary>
        /// Tries to get double value with the specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="defaultIfNotFound">Value default if setting does not exist.</param>
        /// <returns>Double value of setting or default.</returns>
        public double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound = 0)
	    {
		    if (!Exists(settingkey)) { return defaultIfNotFound; }
		    return GetDoubleValue(settingkey);
	    }

        /// <summary>
        /// Tries to get enumeration value with the specified key.
        /// </summary>
        /// <typeparam name="TEnum">Type of the enumeration.</typeparam>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="defaultIfNotFound">Value default if setting does not exist.</param>
        /// <returns>Enumeration value of setting or default.</returns>
        public TEnum TryGetEnumValue<TEnum>(ushort settingkey, TEnum defaultIfNotFound = default(TEnum)) where TEnum : struct
        {
            if (Exists(settingkey))
            {
                string value = GetStringValue(settingkey);
                TEnum r;
                // Unlike the other Try methods, text that does not parse falls back to the default
                // instead of throwing.
                if (Enum.TryParse<TEnum>(value, out r))
                {
                    return r;
                }
            }
            return defaultIfNotFound;
        }

        /// <summary>
        /// Tries to get integer value with the specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="defaultIfNotFound">Value default if setting does not exist.</param>
        /// <returns>Integer value of setting or default.</returns>
        public int TryGetIntValue(ushort settingkey, int defaultIfNotFound = 0)
	    {
		    if (!Exists(settingkey)) { return defaultIfNotFound; }
		    return GetIntValue(settingkey);
	    }

        /// <summary>
        /// Tries to get long value with the specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="defaultIfNotFound">Value default if setting does not exist.</param>
        /// <returns>Long value of setting or default.</returns>
        public long TryGetLongValue(ushort settingkey, long defaultIfNotFound = 0)
	    {
		    if (!Exists(settingkey)) { return defaultIfNotFound; }
		    return GetLongValue(settingkey);
	    }

        /// <summary>
        /// Tries to get string value with the specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <returns>String value of setting or <see cref="String.Empty"/>.</returns>
        public string TryGetStringValue(ushort settingkey)
	    {
		    // A missing setting and a setting stored as an empty string both return an empty
		    // string.
		    if (!Exists(settingkey)) { return String.Empty; }
		    return GetStringValue(settingkey);
	    }

        /// <summary>
        /// Sets boolean value with specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="value">Value of setting.</param>
        public void SetBoolValue(ushort settingkey, bool value)
	    {
		    // Writes "True" or "False", the form Boolean.Parse reads back.
		    string valueString = value ? Boolean.TrueString : Boolean.FalseString;
		    SetStringValue(settingkey, valueString);
	    }

        /// <summary>
        /// Sets double value with specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="value">Value of setting.</param>
        public void SetDoubleValue(ushort settingkey, double value)
	    {
		    string valueString = value.ToString(mNumberFormatter);
		    SetStringValue(settingkey, valueString);
	    }

        /// <summary>
        /// Sets integer value with specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="value">Value of setting.</param>
        public void SetIntValue(ushort settingkey, int value)
	    {
		    string valueString = value.ToString(mNumberFormatter);
		    SetStringValue(settingkey, valueString);
	    }

        /// <summary>
        /// Sets long value with specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="value">Value of setting.</param>
        public void SetLongValue(ushort settingkey, long value)
	    {
		    string valueString = value.ToString(mNumberFormatter);
		    SetStringValue(settingkey, valueString);
	    }

        /// <summary>
        /// Sets string value with specified key.
        /// </summary>
        /// <param name="settingkey">Key of setting.</param>
        /// <param name="value">Value of setting.</param>
	    public void SetStringValue(ushort settingkey, string value)
	    {
		    bool valueWasUpdated = false;
		    ExecuteCommand((ctx, settings) =>
		    {
			    // The lookup and the write run inside one write lock, so two writers in this
			    // process cannot both add the same key.
			    var setting = settings.FirstOrDefault(s => s.SettingKey == settingkey);
			    if (setting == null)
			    {
				    setting = new SharedSetting {SectionID = this.mSectionID};
				    setting.SettingKey = settingkey;
				    setting.Value = value;
				    ctx.Settings.Add(setting);
				    valueWasUpdated = true;
				    ctx.SaveChanges();
			    }
			    else
			    {
				    // Writing an unchanged value does not save or raise SettingChanged.
				    if(!string.Equals(setting.Value, value))
				    {
					    setting.Value = value;
					    valueWasUpdated = true;
					    ctx.SaveChanges();
				    }
			    }
		    });
		    // The event is raised after the write lock is released, so handlers do not run while
		    // the lock is held.
		    if (valueWasUpdated)
		    {
			    OnSettingChanged(settingkey);
		    }
	    }

        /// <summary>
        /// Deletes setting with the specified key.
        /// </summary>
        /// <param name="settingKey">Key of setting.</param>
        public void DeleteSetting(ushort settingKey)
	    {
		    ExecuteCommand((ctx, settings) =>
		    {
			    var setting = settings.FirstOrDefault(s => s.SettingKey == settingKey);
			    if (setting != null)
			    {
				    // Deleting a key that does not exist does nothing and raises no event; a
				    // successful delete raises no event either.
				    ctx.Settings.Remove(setting);
				    ctx.SaveChanges();
			    }
		    });
	    }

        /// <summary>
        /// Loads settings from persistence layer.
        /// </summary>
	    public void RefreshSettings()
	    {
	        //Nothing to refresh
	    }

        /// <summary>
        /// Raises external event
        /// </summary>
        /// <param name="settingkey">Setting key</param>
	    private void OnSettingChanged(ushort settingkey)
	    {
		    SettingChangedEventHandler handler = this.SettingChanged;
            if (handler != null) 
            {
                handler(this, new SettingChangedEventArgs(settingkey));
            }
	    }
        
        /// <summary>
        /// Method that Gets database context and execute a command in write lock.
        /// </summary>
        /// <param name="command">Command to execute.</param>
	    private void ExecuteCommand(Action<WorkspaceMetadataDatabaseContext, IQueryable<SharedSetting>> command)
	    {
		    mReadWriteLock.DoWrite(() =>
		    {
				mService.ExecuteAction(mWorkspaceDirectoryPath, ctx => 
				command(ctx, ctx.Settings.Where(s => s.SectionID == mSectionID)));
			});
	    }

        /// <summary>
        /// Method that Gets database context and execute a query in read lock.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <typeparam name="TResult">Type return of query</typeparam>
        /// <returns>The result of query</returns>
	    private TResult ExecuteQuery<TResult>(Func<IQueryable<SharedSetting>, TResult> query)
	    {
		    return mReadWriteLock.DoRead(() =>
		    {
                // Each call opens the database through the service for this workspace path, so
                // values are never cached and RefreshSettings has nothing to do.
                return mService.ExecuteAction(mWorkspaceDirectoryPath, ctx => 
                    query(ctx.Settings.Where(s => s.SectionID == mSectionID)));
		    });
        }
    }
} // namespace Connecter.Teamwork.Serverless.DataAccess
