/*
 * Pulls the preview image out of a DWG file and returns it as a separate in-memory stream at
 * position 0. The path overload opens the file for shared reading and hands it to the stream
 * overload. That overload reads an Int32 at byte 13, seeks to 20 plus that value, and walks the
 * image entry table found there. The first BMP or PNG entry is copied out, and a BMP entry gets a
 * 14-byte file header so it decodes as a .bmp. Any failure is rethrown as an InvalidDataException,
 * while a missing image returns false.
 */
using System;
using System.IO;

namespace Sybelio.FileFormats.Dwg
{
	internal class DwgTumbnailReader
	{
		private static class DWGThumbnailImageCodes
		{
			public const byte BMP = 2;
			public const byte PNG = 6;
			public const byte NULL = 3;
		}
		
		public static bool TryReadToStream(string filePath, out Stream thumbStream)
		{
			thumbStream = null;
			var ok = false;
			
			try
			{
				using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
					ok = TryReadToStream(fileStream, out thumbStream);
			}
			catch (Exception e)
			{
				throw new InvalidDataException("Failed to extract dwg thumbnail", e);
			}
			
			return ok;
		}
		
		public static bool TryReadToStream(Stream dwgStream, out Stream thumbStream)
		{
			thumbStream = null;
			var ok = false;

			try
			{
				// Disposing the BinaryReader also closes dwgStream, so the caller's stream is
				// closed once this method returns or throws.
				using (var binaryReader = new BinaryReader(dwgStream))
				{
					GoToThumbnailOffset(dwgStream, binaryReader);
					
					ok = TryReadThumbnail(dwgStream, binaryReader, out thumbStream);
				}
			}
			catch (Exception e)
			{
				throw new InvalidDataException("Failed to extract dwg thumbnail", e);
			}
			
			return ok;
		}

		private static void GoToThumbnailOffset(Stream dwgStream, BinaryReader binaryReader)
		{
			dwgStream.Seek(13, SeekOrigin.Begin);		// Start at byte 13 (Thumbnail Preview information offset value)
			dwgStream.Seek(20 + binaryReader.ReadInt32(), SeekOrigin.Begin);	// Read the next four bytes as an Int32 containing the DXF data size seek, 20 to that DXF offset value
		}

		private static bool TryReadThumbnail(Stream dwgStream, BinaryReader binaryReader, out Stream stream)
		{
			stream = null;
			
			var found = false;
			
			// Each entry is 9 bytes: a code byte, an Int32 start offset and an Int32 size. Codes
			// other than BMP, PNG and NULL are skipped. A NULL code ends the search with false,
			// and so does a count of 0 or 1, which reads no entries.
			var sectionCount = binaryReader.ReadByte();
			// Verify that we have data to read
			if (sectionCount > 1)
			{
				for (short i = 1; i <= sectionCount; i++)
				{
					var imageCode = binaryReader.ReadByte();
					var imageHeaderStart = binaryReader.ReadInt32();
					var imageHeaderSize = binaryReader.ReadInt32();
					
					if (imageCode == DWGThumbnailImageCodes.BMP)
					{
						stream = FromBMP(dwgStream, binaryReader, imageHeaderStart, imageHeaderSize);
						found = true;
						break;
					}
					
					if (imageCode == DWGThumbnailImageCodes.PNG)
					{
						stream = FromPNG(dwgStream, imageHeaderStart);
						found = true;
						break;
					}
					
					if (imageCode == DWGThumbnailImageCodes.NULL)
					{
						found = false;
						break;
					}
				}
			}
			
			return found;
		}
		
		private static Stream FromPNG(Stream dwgStream, int imageHeaderStart)
		{
			if (imageHeaderStart < 0 || imageHeaderStart > dwgStream.Length)
				throw new InvalidDataException("Thumbnail image offset is outside the dwg file");
			
			var stream = new MemoryStream();
			
			dwgStream.Seek(imageHeaderStart, SeekOrigin.Begin);
			// Copies everything from the offset to the end of the DWG stream; the entry's size is
			// not used here.
			dwgStream.CopyTo(stream);
			stream.Position = 0;
			
			return stream;
		}
		
		private static Stream FromBMP(Stream dwgStream, BinaryReader binaryReader, int imageHeaderStart, int imageHeaderSize)
		{
			if (imageHeaderStart < 0 || imageHeaderStart > dwgStream.Length)
				throw new InvalidDataException("Thumbnail image offset is outside the dwg file");
			
			if (imageHeaderSize < 0 || imageHeaderSize > dwgStream.Length - imageHeaderStart)
				throw new InvalidDataException("Thumbnail image size exceeds the dwg file");
			
			dwgStream.Seek(imageHeaderStart, SeekOrigin.Begin);		//To the start of the bitmap info header
			
			binaryReader.ReadBytes(14);			//skip size, width, height and planes
			
			var bitsPerPixel = binaryReader.ReadUInt16();
			binaryReader.ReadBytes(4);			//skip compression
			var imageDataSize = binaryReader.ReadUInt32();
			
			dwgStream.Seek(imageHeaderStart, SeekOrigin.Begin);		//Back to the start of the bitmap info header
			
			var infoHeader = binaryReader.ReadBytes(imageHeaderSize);
			
			// Palette bytes are 4 per colour for depths up to 8 and none above. For example, 8
			// bits gives 4 × 256 = 1024 and 24 bits gives 0. The 54 is the 14-byte file header
			// plus a 40-byte info header. With 8 bits and an imageDataSize of 5000, bfSize = 54 +
			// 1024 + 5000 = 6078.
			var numColors = Convert.ToUInt32(Math.Truncate(bitsPerPixel < 9 ? 4 * Math.Pow(2, bitsPerPixel) : 0D));

			var fileSize = 54u + numColors + imageDataSize;
			
			var outStream = new MemoryStream();
			var memStream = new MemoryStream();
			// Disposing the BinaryWriter closes memStream, so the bytes are copied first into
			// outStream, which stays open for the caller.
			using (var binaryWriter = new BinaryWriter(memStream))
			{
				binaryWriter.Write(Convert.ToUInt16(0x4D42));      				// bfType = BM
				binaryWriter.Write(fileSize);          							// bfSize
				binaryWriter.Write((ushort)0);         							// bfReserved1
				binaryWriter.Write((ushort)0);         							// bfReserved2
				binaryWriter.Write(54u + numColors);	// bfOffBits
				binaryWriter.Write(infoHeader); 								// Bitmap info header

				memStream.Position = 0;
				memStream.CopyTo(outStream);
			}

			outStream.Position = 0;

			return outStream;
		}
	}
}
