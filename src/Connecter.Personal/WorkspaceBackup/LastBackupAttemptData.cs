namespace Connecter.WorkspaceBackup
{
	using System;

	/// <summary>
	/// When the last backup was attempted (UTC) and whether it succeeded; stored as JSON in the
	/// backup settings.
	/// </summary>
	internal class LastBackupAttemptData
	{
		public DateTime AttemptedAt { get; set; }
		public bool IsSuccessful { get; set; }

		public LastBackupAttemptData()
		{
		}

		public LastBackupAttemptData(DateTime attemptedAt, bool isSuccessful)
		{
			AttemptedAt = attemptedAt;
			IsSuccessful = isSuccessful;
		}
	}
}
