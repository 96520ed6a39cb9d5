/*
 * Content location that identifies stored content by a file name only.
 */
using Newtonsoft.Json;
namespace Connecter.Teamwork.Components.VersionControlSystem.InFolder
{
	internal class InFolderContentLocation : FileContentLocation
	{
		public string FileName { get; set; }
	}
}
