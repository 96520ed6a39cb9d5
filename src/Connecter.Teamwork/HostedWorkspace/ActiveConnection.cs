/*
 * Entity for one row of the active connections table, recording which user and application is
 * connected and when the entry lapses.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Connecter.Teamwork.HostedWorkspace
{
	internal class ActiveConnection
	{
		public long ID { get; private set; }
		public long UserID { get; private set; }
		public string UserName { get; private set; }
		public string ApplicationGUID { get; set; }
		public string ApplicationVersion { get; set; }
		public DateTime Expires { get; set; }
		public DateTime? ConnectionTime { get; set; }

		/// <summary>
		/// Parameterless constructor used by Entity Framework to materialise rows.
		/// </summary>
		private ActiveConnection()
		{
		}

		public ActiveConnection(long userID, string userName, string applicationGuid, string applicationVersion, DateTime expires, DateTime connectionTime)
		{
			UserID = userID;
			ApplicationGUID = applicationGuid;
			ApplicationVersion = applicationVersion;
			Expires = expires;
			UserName = userName;
			ConnectionTime = connectionTime;
		}

		public bool IsExpired()
		{
			// Compared against UtcNow, so Expires must be stored in UTC, or the entry lapses early
			// or late by the local offset.
			return DateTime.UtcNow > Expires;
		}
	}
}
