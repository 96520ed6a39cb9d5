/*
 * Compares a local file with a product file record by name and then by hash, and packs or unpacks
 * the record's hash history as a semicolon-separated string.
 */
using sybelio.api.Rest.Data.Items;
using sybelio.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Connecter.Model.WebProducts.DC.Utility
{
	internal static class DCWebProductFilesServiceProvider
	{
		public static FileComparison CompareFiles(string fileFullPath, string fileHash, BusinessObjects.WebProducts.ProductFile productFile)
		{
			var fileName = Path.GetFileName(fileFullPath);

			if (!FileUtils.EqualFileNames(fileName, productFile.FileName))
			{
				return FileComparison.NOT_EQUAL;
			}

			// The names must match first. Then the current hash gives EQUAL, a hash from the
			// history gives OLDER, and anything else gives NOT_EQUAL.
			return CompareHashes(fileHash, productFile);
		}

		public static FileComparison CompareHashes(string fileHash, BusinessObjects.WebProducts.ProductFile productFile)
		{
			if (string.Equals(fileHash, productFile.FileHash, StringComparison.OrdinalIgnoreCase))
			{
				return FileComparison.EQUAL;
			}

			// For records built by CreateProductFile the history includes the current hash too,
			// but that case has already returned EQUAL above.
			var historyHashes = DecompressFileHashes(productFile.FileHashesHistory);

			foreach (var historyHash in historyHashes)
			{
				if (string.Equals(fileHash, historyHash, StringComparison.OrdinalIgnoreCase))
				{
					return FileComparison.OLDER;
				}
			}
			
			return FileComparison.NOT_EQUAL;
		}

		public static string CompressFileHashes(IEnumerable<string> fileHashes)
		{
			var sb = new StringBuilder();

			foreach (var fileHash in fileHashes)
			{
				sb.Append(fileHash + ";");
			}

			// Drops the trailing separator; for example ["a","b"] gives "a;b". With no hashes the
			// builder is empty and this Remove call throws.
			sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		public static string[] DecompressFileHashes(string fileHashes)
		{
			return fileHashes.Split(';');
		}

		public static BusinessObjects.WebProducts.ProductFile CreateProductFile(BusinessObjects.WebProducts.Product product, ProductFile file, BusinessObjects.WebProducts.DCResourcePackage thisFilePackage)
		{
			var productFile = new BusinessObjects.WebProducts.ProductFile();

			productFile.FileName = file.fileName;
			productFile.FileSize = file.fileSize;
			// The first entry of the web hash list is taken as the current hash, while the whole
			// list, including that entry, becomes the history.
			productFile.FileHash = file.fileHashes[0];
			productFile.FileHashesHistory = DCWebProductFilesServiceProvider.CompressFileHashes(file.fileHashes);
			productFile.FileSize = file.fileSize;
			productFile.DCResourcePackage = thisFilePackage;
			productFile.Product = product;

			return productFile;
		}
	}
}
