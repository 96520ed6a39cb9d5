/*
 * Pairs a preview's file name with its SHA-256 hash; neither can change after construction.
 */
using Connecter.Cryptography;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public class RevisonPreviewDetails
	{
		public FileName FileName { get; private set; }

		public SHA256Hash Hash { get; private set; }

		public RevisonPreviewDetails (FileName fileName, SHA256Hash hash)
		{
			FileName = fileName;
			Hash = hash;
		}
	}
}
