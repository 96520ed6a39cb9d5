/*
 * Stores one user's settings as text rows in a database and converts typed values to and from
 * invariant-culture strings. Every typed getter ends in GetStringValue and every typed setter ends
 * in SetStringValue. Those, like Exists and DeleteSetting, run through ExecuteQuery or
 * ExecuteCommand. Each call opens a fresh SettingsContext, limits rows to this user's ID and runs
 * under the instance's reader/writer lock in read or write mode. Inserts and changed values raise
 * SettingChanged, but deletes do not. The Try variants call Exists first and return a default when
 * no row is found.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork
{
	/// <summary>
	/// Provides settings that are bound to a user in a hosted workspace.
	/// </summary>
	internal class HostedTeamworkUserSettingsProvider : ISettingsProvider
	{
		#region Fields

		/// <summary>
		/// Provides methods for converting text to numbers and numbers to text.
		/// </summary>
		/// <remarks>Uses the <see cref="CultureInfo.InvariantCulture"/> by default.</remarks>
		protected readonly IFormatProvider mNumberFormatter;

		private readonly long mUserID;
		private readonly string mConnectionString;
		/// <summary>
		/// The lock is per instance, so it only orders calls made through this provider object.
		/// </summary>
		private readonly ReaderWriterLockSlim mReadWriteLock;

		#endregion

		/// <inheritdoc/>
		public event SettingChangedEventHandler SettingChanged;

		#region Ctors

		/// <summary>
		/// Creates a new user settings provider from an existing user in a known hosted TW workspace.
		/// </summary>
		public HostedTeamworkUserSettingsProvider(IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user)
		{
			mUserID = user.ID;
			// The connection string is copied once here, so later changes to the workspace's
			// database name or credentials do not reach this provider.
			mConnectionString = workspace.ConnectionString;

			// Recursion is allowed so a thread that already holds the lock can enter it again
			// without a LockRecursionException.
			mReadWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

			mNumberFormatter = CultureInfo.InvariantCulture.NumberFormat;
		}

		#endregion

		#region Implementation of ISettingsProvider

		/// <inheritdoc/>
		public bool Exists(ushort settingkey)
		{
			return this.ExecuteQuery(settings =>
				settings.Any(s => s.SettingKey == settingkey));
		}

		/// <inheritdoc/>
		public int GetIntValue(ushort settingkey)
		{
			string value = GetStringValue(settingkey);
			// The invariant format means text written by SetIntValue parses the same on any
			// machine culture. A missing row throws SettingNotFoundException from GetStringValue,
			// and non-numeric text throws FormatException.
			return int.Parse(value, mNumberFormatter);
		}

		/// <inheritdoc/>
		public long GetLongValue(ushort settingkey)
		{
			string value = GetStringValue(settingkey);
			return long.Parse(value, mNumberFormatter);
		}

		/// <inheritdoc/>
		public double GetDoubleValue(ushort settingkey)
		{
			string value = GetStringValue(settingkey);
			// For example, SetDoubleValue(k, 1.5) stores "1.5", and that text parses back to 1.5
			// even where the local decimal separator is a comma.
			return double.Parse(value, mNumberFormatter);
		}

		/// <inheritdoc/>
		public bool GetBoolValue(ushort settingkey)
		{
			string value = GetStringValue(settingkey);
			// bool.Parse ignores case, so it accepts the "True" and "False" written by
			// SetBoolValue. Any other text throws FormatException.
			return bool.Parse(value);
		}

		/// <inheritdoc/>
		public string GetStringValue(ushort settingkey)
		{
			UserSetting setting = null;

			setting = this.ExecuteQuery(settings =>
				settings.FirstOrDefault(s => s.SettingKey == settingkey));

			if (setting == null) {
				throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
			}
			return setting.Value;
		}

		/// <inheritdoc/>
		public TEnum GetEnumValue<TEnum>(ushort settingKey)
		{
			string value = GetStringValue(settingKey);
			// Enum.Parse is case-sensitive here and accepts a member name or a numeric string.
			// Unknown names throw instead of falling back, unlike TryGetEnumValue.
			return (TEnum)Enum.Parse(typeof(TEnum), value);
		}

		/// <inheritdoc/>
		public int TryGetIntValue(ushort settingkey, int defaultIfNotFound)
		{
			// Exists and GetIntValue are two separate reads. A row that exists but holds text that
			// is not a number still throws from the parse.
			return Exists(settingkey) ? GetIntValue(settingkey) : defaultIfNotFound;
		}

		/// <inheritdoc/>
		public long TryGetLongValue(ushort settingkey, long defaultIfNotFound)
		{
			return Exists(settingkey) ? GetLongValue(settingkey) : defaultIfNotFound;
		}

		/// <inheritdoc/>
		public double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound)
		{
			return Exists(settingkey) ? GetDoubleValue(settingkey) : defaultIfNotFound;
		}

		/// <inheritdoc/>
		public bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound)
		{
			return Exists(settingkey) ? GetBoolValue(settingkey) : defaultIfNotFound;
		}

		/// <inheritdoc/>
		public string TryGetStringValue(ushort settingkey)
		{
			// A missing key and a stored empty string both come back as an empty string.
			return Exists(settingkey) ? GetStringValue(settingkey) : string.Empty;
		}

		/// <inheritdoc/>
		public TEnum TryGetEnumValue<TEnum>(ushort settingKey, TEnum defaultIfNotFound)
			where TEnum : struct
		{
			if (Exists(settingKey)) {
				string value = GetStringValue(settingKey);

				TEnum enumValue;
				// Unparsable text falls through to the default instead of throwing. Enum.TryParse
				// also accepts numeric strings that match no defined member.
				if (Enum.TryParse(value, out enumValue)) {
					return enumValue;
				}
			}
			return defaultIfNotFound;
		}

		/// <inheritdoc/>
		public void SetIntValue(ushort settingkey, int value)
		{
			string valueAsString = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, valueAsString);
		}

		/// <inheritdoc/>
		public void SetLongValue(ushort settingkey, long value)
		{
			string valueAsString = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, valueAsString);
		}

		/// <inheritdoc/>
		public void SetDoubleValue(ushort settingkey, double value)
		{
			string valueAsString = value.ToString(mNumberFormatter);
			SetStringValue(settingkey, valueAsString);
		}

		/// <inheritdoc/>
		public void SetBoolValue(ushort settingkey, bool value)
		{
			string valueAsString = value ? bool.TrueString : bool.FalseString;
			SetStringValue(settingkey, valueAsString);
		}

		/// <inheritdoc/>
		public void SetStringValue(ushort settingkey, string value)
		{
			// This is set inside the write command and read after it returns, so handlers run
			// outside the database call.
			var valueWasUpdated = false;

			ExecuteCommand((ctx, settings) =>
			{
				var setting = settings.FirstOrDefault(s => s.SettingKey == settingkey);

				if (setting == null) {
					setting = new UserSetting
					{
						UserID = mUserID,
						SettingKey = settingkey,
						Value = value
					};
					ctx.Settings.Add(setting);
					valueWasUpdated = true;
					ctx.SaveChanges();
				}
				else if (!string.Equals(setting.Value, value)) {
					setting.Value = value; 
					valueWasUpdated = true;
					ctx.SaveChanges();
				}
			});

			if (valueWasUpdated) {
				OnSettingChanged(settingkey);
			}
		}

		/// <inheritdoc/>
		public void DeleteSetting(ushort settingKey)
		{
			// A missing key is a no-op. This method never raises SettingChanged.
			ExecuteCommand((ctx, settings) =>
			{
				var setting = settings.FirstOrDefault(s => s.SettingKey == settingKey);

				if (setting != null) {
					ctx.Settings.Remove(setting);
					ctx.SaveChanges();
				}
			});
		}

		/// <inheritdoc/>
		public void RefreshSettings()
		{
			// Nothing to do, user settings are always up-to-date.
		}

		#endregion

		#region Private implementation methods

		/// <summary>
		/// Raises the <see cref="SettingChanged"/> event.
		/// </summary>
		protected virtual void OnSettingChanged(ushort settingkey)
		{
			// Handlers run synchronously on the thread that made the change. With no subscribers,
			// nothing happens.
			SettingChanged?.Invoke(this,
				new SettingChangedEventArgs(settingkey));
		}

		/// <summary>
		/// Executes a read query to the settings database.
		/// </summary>
		private TResult ExecuteQuery<TResult>(Func<IQueryable<UserSetting>, TResult> query)
		{
			return mReadWriteLock.DoRead(() =>
			{
				using (var ctx = new SettingsContext(mConnectionString)) {
					// The query must produce a concrete result, as Any or FirstOrDefault do,
					// because the context is disposed when this block ends. A deferred IQueryable
					// would run after disposal.
					return query(ctx.Settings.Where(s => s.UserID == mUserID));
				}
			});
		}

		/// <summary>
		/// Executes a write query to the settings database.
		/// </summary>
		private void ExecuteCommand(Action<SettingsContext, IQueryable<UserSetting>> command)
		{
			mReadWriteLock.DoWrite(() =>
			{
				using (var ctx = new SettingsContext(mConnectionString)) {
					// Commands get the context itself so they can add or remove rows and call
					// SaveChanges.
					command(ctx, ctx.Settings.Where(s => s.UserID == mUserID));
				}
			});
		}

		#endregion
	}
}
