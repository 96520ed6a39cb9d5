/*
 * Maps a ContentMode to the compression service used to store and read content: GZip for
 * Compressed, none for NotCompressed, and any other value throws.
 */
using System;
using Connecter.Compression;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class ContentModeExtensions
	{
		internal static ICompressionService GetCompressionService(this ContentMode mode)
		{
			switch (mode)
			{
				case ContentMode.Compressed:
					return CompressionServices.GZip;
				case ContentMode.NotCompressed:
					return CompressionServices.NoCompression;
				default:
					throw new NotSupportedException("ContentMode not supported");
			}
		}
	}
}
