/*
 * Stores settings as strings in a PostgreSQL table through Entity Framework, keyed by a ushort
 * setting key, with subclasses supplying the context, the row filter and new rows. Typed getters
 * and setters convert values to and from invariant-culture strings and funnel into GetStringValue
 * and SetStringValue. Reads run through ExecuteQuery inside mReadWriteLock.DoRead and make up to
 * three attempts on database errors. Writes run through ExecuteCommand inside DoWrite and make one
 * attempt. Each call opens and disposes its own context, and SettingChanged fires only after a
 * write that inserted a row or changed a value.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Connecter.Security;
using Npgsql;

namespace Connecter.Teamwork
{
	internal abstract class HostedTeamworkInDatabaseSettingsProviderBase<TContext, TSetting> : ISettingsProvider
		where TContext : SettingsContextBase<TSetting>
		where TSetting : SettingBase
	{
		/// <summary>
		/// Invariant culture makes a number written on one machine parse the same on another, so
		/// 1234.5 is stored as "1234.5" regardless of local decimal separators.
		/// </summary>
		protected readonly IFormatProvider mNumberFormatter;
		/// <summary>
		/// Recursion is allowed, so a thread that already holds this lock can enter it again
		/// without deadlocking.
		/// </summary>
		protected readonly ReaderWriterLockSlim mReadWriteLock;
		protected readonly string mConnectionString;

		/// <summary>
		/// Total attempts per read, not extra retries: a read fails at most three times, with two
		/// pauses in between.
		/// </summary>
		const int RetriesCount = 3;
		const int TimeoutInMilliseconds = 200;

		protected abstract TSetting CreateSetting();

		protected abstract TContext CreateContext(string connectionString);

		/// <summary>
		/// Every query and command sees only the rows this returns, so a subclass can scope one
		/// shared table to its own slice.
		/// </summary>
		protected abstract IQueryable<TSetting> FilterSettings(TContext ctx);

		public event SettingChangedEventHandler SettingChanged;

		protected HostedTeamworkInDatabaseSettingsProviderBase(string connectionString)
		{
			mReadWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
			mNumberFormatter = CultureInfo.InvariantCulture.NumberFormat;
			mConnectionString = connectionString;
		}


		public bool Exists(ushort settingkey)
		{
			return ExecuteQuery(settings => settings.Any(s => s.SettingKey == settingkey));
		}

		public int GetIntValue(ushort settingkey)
		{
			var value = GetStringValue(settingkey);
			// Throws FormatException if the stored text is not an integer and OverflowException if
			// it is out of range.
			return int.Parse(value, mNumberFormatter);
		}

		public long GetLongValue(ushort settingkey)
		{
			var value = GetStringValue(settingkey);
			return long.Parse(value, mNumberFormatter);
		}

		public double GetDoubleValue(ushort settingkey)
		{
			var value = GetStringValue(settingkey);
			return double.Parse(value, mNumberFormatter);
		}

		public bool GetBoolValue(ushort settingkey)
		{
			var value = GetStringValue(settingkey);
			// bool.Parse ignores culture and case but accepts only "True" or "False" text, so "1"
			// throws.
			return bool.Parse(value);
		}

		public string GetStringValue(ushort settingkey)
		{
			TSetting setting = null;
			// If several rows in the filtered set share the key, the first one the database
			// returns wins.
			setting = ExecuteQuery(settings => settings.FirstOrDefault(s => s.SettingKey == settingkey));

			if (setting == null)
				throw new SettingNotFoundException("cannot find setting with id: " + settingkey);

			return setting.Value;
		}

		public TEnum GetEnumValue<TEnum>(ushort settingKey)
		{
			var value = GetStringValue(settingKey);
			// Enum.Parse is case-sensitive and also accepts numeric text, so "3" parses even if no
			// member has that value.
			return (TEnum)Enum.Parse(typeof(TEnum), value);
		}

		public int TryGetIntValue(ushort settingkey, int defaultIfNotFound)
		{
			// Exists and the Get call are two separate queries, so a row deleted in between still
			// raises SettingNotFoundException, and a badly formatted value still throws.
			if (!Exists(settingkey))
				return defaultIfNotFound;

			return GetIntValue(settingkey);
		}

		public long TryGetLongValue(ushort settingkey, long defaultIfNotFound)
		{
			if (!Exists(settingkey))
				return defaultIfNotFound;

			return GetLongValue(settingkey);
		}

		public double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound)
		{
			if (!Exists(settingkey))
				return defaultIfNotFound;

			return GetDoubleValue(settingkey);
		}

		public bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound)
		{
			if (!Exists(settingkey))
				return defaultIfNotFound;

			return GetBoolValue(settingkey);
		}

		public string TryGetStringValue(ushort settingkey)
		{
			// A missing setting and a stored empty string both come back as string.Empty, so
			// callers cannot tell them apart.
			if (!Exists(settingkey))
				return string.Empty;

			return GetStringValue(settingkey);
		}

		public TEnum TryGetEnumValue<TEnum>(ushort settingKey, TEnum defaultIfNotFound) where TEnum : struct
		{
			if (Exists(settingKey))
			{
				string setting = GetStringValue(settingKey);

				TEnum result;
				// Text that does not parse falls through to the default instead of throwing,
				// unlike GetEnumValue.
				if (Enum.TryParse<TEnum>(setting, out result))
				{
					return result;
				}
			}

			return defaultIfNotFound;
		}

		public void SetIntValue(ushort settingkey, int value)
		{
			var strValue = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, strValue);
		}

		public void SetLongValue(ushort settingkey, long value)
		{
			var strValue = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, strValue);
		}

		public void SetDoubleValue(ushort settingkey, double value)
		{
			var strValue = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, strValue);
		}

		public void SetBoolValue(ushort settingkey, bool value)
		{
			var strValue = value ? bool.TrueString : bool.FalseString;
			SetStringValue(settingkey, strValue);
		}

		public void SetStringValue(ushort settingkey, string value)
		{
			bool valueWasUpdated = false;
			// The lambda runs under the write lock, and the flag it sets is read after the lock is
			// released.
			ExecuteCommand((ctx, setting) =>
			{
				var settingsToUpdate = setting.FirstOrDefault(s => s.SettingKey == settingkey);

				if (settingsToUpdate == null)
				{
					settingsToUpdate = CreateSetting();

					settingsToUpdate.SettingKey = settingkey;
					settingsToUpdate.Value = value;

					// The new row has only SettingKey, Value and whatever CreateSetting set, such
					// as a subclass's scoping column.
					ctx.Settings.Add(settingsToUpdate);
					valueWasUpdated = true;

					ctx.SaveChanges();
				}
				else if (!string.Equals(settingsToUpdate.Value, value))
				{
					// Writing the same value again saves nothing and raises no event, so handlers
					// only see real changes.
					settingsToUpdate.Value = value;
					valueWasUpdated = true;

					ctx.SaveChanges();
				}
			});

			// The event is raised after DoWrite returns, so handlers that read settings do not run
			// inside the write lock.
			if (valueWasUpdated)
				OnSettingChanged(settingkey);
		}

		public void DeleteSetting(ushort settingKey)
		{
			ExecuteCommand((ctx, setting) =>
			{
				var settingToUpdate = setting.FirstOrDefault(s => s.SettingKey == settingKey);

				if (settingToUpdate != null)
				{
					// Deleting raises no SettingChanged event, and deleting a missing key does
					// nothing.
					ctx.Settings.Remove(settingToUpdate);

					ctx.SaveChanges();
				}
			});
		}

		public void RefreshSettings()
		{
		}

		protected virtual void OnSettingChanged(ushort settingkey)
		{
			// Without this check, raising an event that has no subscribers would throw
			// NullReferenceException.
			if (SettingChanged != null)
				SettingChanged(this, new SettingChangedEventArgs(settingkey));
		}

		private TResult ExecuteQuery<TResult>(Func<IQueryable<TSetting>, TResult> query)
		{
			return mReadWriteLock.DoRead(() =>
			{
				TResult result = default(TResult);

				for (int retry = 1; retry <= RetriesCount; retry++)
				{
					try
					{
						using (var ctx = CreateContext(mConnectionString))
						{
							// The query delegate must materialise its result, as Any or
							// FirstOrDefault do, because the context is disposed as soon as this
							// block ends.
							result = query(this.FilterSettings(ctx));

							// Leaves the retry loop after the first successful attempt.
							break;
						}
					}
					catch (Exception ex)
					{
						// Only these two exception types are retried: if attempts 1 and 2 fail,
						// each is followed by a 200 ms sleep, and a failure on attempt 3 is
						// rethrown.
						if (ex is NpgsqlException || ex is System.Data.Entity.Core.EntityCommandExecutionException)
						{
							// retry in case we are running in database mode over a network share and don't have a connection at the moment

							if (retry == RetriesCount)
								throw;

							// The sleep happens while the read lock is still held, so writers wait
							// through the retries.
							Thread.Sleep(TimeoutInMilliseconds);
						}
						else
						{
							// unhandled error
							throw;
						}
					}
				}

				return result;
			});
		}

		private void ExecuteCommand(Action<TContext, IQueryable<TSetting>> command)
		{
			mReadWriteLock.DoWrite(() =>
			{
				// Commands are not retried; any database exception goes straight to the caller.
				using (var ctx = CreateContext(mConnectionString))
				{
					command(ctx, FilterSettings(ctx));
				}
			});
		}
	}

	internal abstract class SettingsContextBase<TSetting> :
		DbContext
		where TSetting : SettingBase
	{
		public DbSet<TSetting> Settings { get; set; }

		/// <summary>
		/// Passing true lets the context own the connection and dispose it along with itself.
		/// </summary>
		public SettingsContextBase(string connectionString)
			: base(new NpgsqlConnection(connectionString), true)
		{
		}
	}

	internal abstract class SettingBase
	{
		public long ID { get; set; }
		/// <summary>
		/// Stored as int while callers pass ushort, so keys widen when compared.
		/// </summary>
		public int SettingKey { get; set; }
		public string Value { get; set; }

		protected SettingBase()
		{ }
	}
}
