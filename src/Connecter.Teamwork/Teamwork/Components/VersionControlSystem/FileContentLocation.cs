/*
 * Base record for where revision content is stored; CompressionType defaults to the string None.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class FileContentLocation
	{
		public string StorageProvider { get; set; }

		public string CompressionType { get; set; }

		public FileContentLocation()
		{
			this.CompressionType = "None";
		}
	}
}
