using System;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
	/// <summary>
	/// Reported, not thrown, by GetTextureSourceForSlotAction for a texture slot it cannot load;
	/// FileFullPath is the slot's path as the scene names it ("*0" for the first embedded one).
	/// </summary>
	public class UnknownTextureFormatException : Exception
	{
		public string FileFullPath { get; private set; }

		public UnknownTextureFormatException(string fileFullPath)
			: base(string.Format("The embedded texture {0} names no image format", fileFullPath))
		{
			FileFullPath = fileFullPath;
		}
	}
}
