/*
 * Plain settable copy of a FileIdentity's size, last write time and hash, converted back by
 * ToFileIdentity.
 */
using sybelio.Diagnostics;
using sybelio.IO;
using System;

namespace Connecter.DataAccess.Cache
{
	internal class FileIdentityDTO
	{
		#region Factory

		public static FileIdentityDTO FromFileIdentity(FileIdentity fileIdentity)
		{
			return new FileIdentityDTO()
			{
				FileSize = fileIdentity.FileSize,
				LastWriteTime = fileIdentity.LastWriteTime,
				Hash = fileIdentity.Hash,
			};
		}

		#endregion

		#region Properties

		public long FileSize { get; set; }

		public string Hash { get; set; }

		public DateTime LastWriteTime { get; set; }
		
		#endregion

		#region Methods

		public FileIdentity ToFileIdentity()
		{
			try
			{
				// Any exception from the FileIdentity constructor is swallowed and replaced by an
				// identity of size 0, DateTime.MinValue and an empty hash.
				return new FileIdentity(FileSize, LastWriteTime, Hash);
			}
			catch (Exception)
			{
			}

			return new FileIdentity(0, DateTime.MinValue, string.Empty);
		}

		#endregion
	}
}
