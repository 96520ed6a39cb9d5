/*
 * Holds how content is stored as a single ContentMode. Two shared static instances cover both
 * modes, and the private setter keeps an instance's mode fixed after construction.
 */
using Connecter.Cryptography;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class ContentStorageOptions
	{
		public static readonly ContentStorageOptions Compressed = new ContentStorageOptions(ContentMode.Compressed);
		public static readonly ContentStorageOptions NotCompressed = new ContentStorageOptions(ContentMode.NotCompressed);

		public ContentMode ContentMode { get; private set; }

		public ContentStorageOptions(ContentMode contentMode)
		{
			ContentMode = contentMode;
		}
	}
}
