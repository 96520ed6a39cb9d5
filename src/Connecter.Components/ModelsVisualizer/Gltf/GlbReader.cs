/*
 * Reads a binary glTF (GLB) file and caches the outcome. Read opens the file, decodes the 12-byte
 * header and checks the magic number and version. It then walks the chunks until the stream ends:
 * JSON chunks go to GltfMetadataReader, binary chunks are kept in file order in DataBuffers, and
 * other chunk types are skipped. Once Result is set, later Read calls return it without reopening
 * the file. GltfMetadata is copied from Result after each first read.
 */
using System.Collections.Generic;
using System.IO;
using System;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GlbReader
    {
        private readonly IFileSystem mFileSystem;

        private readonly FilePath mFilePath;

        /// <summary>
        /// Binary chunk payloads in the order they appear in the file. The list only grows during
        /// the single guarded read.
        /// </summary>
        private readonly List<byte[]> mDataBuffers = new List<byte[]>();

        public GltfMetadata GltfMetadata { get; private set; }

        public ReadGltfMetadataResult Result { get; private set; }

        public IReadOnlyList<byte[]> DataBuffers => mDataBuffers;

        public GlbReader(IFileSystem fileSystem, FilePath filePath)
        {
            mFileSystem = fileSystem;
            mFilePath = filePath;
        }

        public ReadGltfMetadataResult Read()
        {
            if (Result == null)
            {
                using (FileStream stream = mFileSystem.OpenFileStreamForReading(mFilePath))
                {
                    var header = ReadHeader(stream);
                    var validateHeaderResult = ValidateHeader(header);
                    if (validateHeaderResult.IsSuccessful)
                    {
                        LoadGltfData(stream);
                        // Result is still null here if the chunk loop met no JSON chunk, for
                        // instance when the file holds only BIN chunks or nothing past the header.
                        // That case is reported as InvalidFormat.
                        if (Result == null)
                            Result = ReadGltfMetadataResult.InvalidFormat(GlbParamters.GltfSupportedVersion);
                    }
                    else
                    {
                        HeaderValidationFailed(validateHeaderResult);
                    }
                }
                // Copied on failure too, so it holds whatever metadata the failed result carries.
                this.GltfMetadata = Result.GltfMetadata;
            }
            return Result;
        }

        private GlbHeader ReadHeader(Stream stream)
        {
            // The 12 header bytes become three ints: magic number, version, total length.
            var headerData = ReadIntData(stream, GlbParamters.HeaderSizeInBytes);
            return new GlbHeader(headerData[0], headerData[1], headerData[2]);
        }

        private ValidateGlbfHeaderResult ValidateHeader(GlbHeader header)
        {
            // The magic number is checked before the version, so a non-GLB file reports
            // InvalidFormat with version 0, the factory's default.
            if (header.MagicNumber != GlbParamters.MagigNumber)
            {
                return ValidateGlbfHeaderResult.InvalidFormat();
            }
            if (header.GltfVersion != GlbParamters.GltfSupportedVersion)
            {
                return ValidateGlbfHeaderResult.UnsupportedVersion(header.GltfVersion);
            }
            return ValidateGlbfHeaderResult.Successful(header.GltfVersion);
        }

        private void HeaderValidationFailed(ValidateGlbfHeaderResult validateHeaderResult)
        {
            // ValidateHeader's only failure statuses are InvalidFormat and UnsupportedVersion, and
            // each maps to the matching result with the version read from the header.
            switch (validateHeaderResult.Status)
            {
                case ReadGltfMetadataStatus.InvalidFormat:
                    Result = ReadGltfMetadataResult.InvalidFormat(validateHeaderResult.GltfVersion);
                    break;
                case ReadGltfMetadataStatus.UnsupportedVersion:
                    Result = ReadGltfMetadataResult.UnsupportedVersion(validateHeaderResult.GltfVersion);
                    break;
            }
        }

        private void LoadGltfData(Stream stream)
        {
            // Each pass consumes an 8-byte chunk header plus that chunk's payload, until the
            // position reaches the end of the stream.
            while (stream.Position != stream.Length)
            {
                GlbChunkInfo chunkInfo = ReadChunkInfo(stream);
                // A negative length, or one longer than the bytes left, ends parsing with
                // InvalidFormat. For example, with 100 bytes remaining a chunk claiming 120 bytes
                // is rejected.
                if (chunkInfo.SizeInBytes < 0 || chunkInfo.SizeInBytes > stream.Length - stream.Position)
                {
                    Result = ReadGltfMetadataResult.InvalidFormat(GlbParamters.GltfSupportedVersion);
                    break;
                }

                // A later JSON chunk replaces the Result of an earlier one. A failed parse stops
                // the loop at once.
                if (chunkInfo.Type == GlbChunkType.JSON)
                {
                    Result = ReadGltfMetadata(stream, chunkInfo);

                    if (Result.HasFailed)
                        break;
                }
                else if (chunkInfo.Type == GlbChunkType.BIN)
                {
                    mDataBuffers.Add(ReadDataBuffer(stream, chunkInfo));
                }
                else
                {
                    // Chunk types other than JSON and BIN are skipped by seeking past their
                    // payload.
                    stream.Seek(chunkInfo.SizeInBytes, SeekOrigin.Current);
                }
            }
        }

        private GlbChunkInfo ReadChunkInfo(Stream stream)
        {
            var chunkHeaderData = ReadIntData(stream, GlbParamters.ChunkInfoSizeInBytes);
            // A GLB chunk header stores the length first and the type second.
            return new GlbChunkInfo((GlbChunkType)chunkHeaderData[1], chunkHeaderData[0]);
        }

        private ReadGltfMetadataResult ReadGltfMetadata(Stream stream, GlbChunkInfo chunkInfo)
        {
            byte[] chunkData = new byte[chunkInfo.SizeInBytes];
            stream.Read(chunkData, 0, chunkData.Length);
            return GltfMetadataReader.Read(chunkData);
        }

        private byte[] ReadDataBuffer(Stream stream, GlbChunkInfo chunkInfo)
        {
            byte[] chunkData = new byte[chunkInfo.SizeInBytes];
            stream.Read(chunkData, 0, chunkData.Length);
            return chunkData;
        }

        private int[] ReadIntData(Stream stream, int bytesToRead)
        {
            byte[] headerData = new byte[bytesToRead];
            stream.Read(headerData, 0, bytesToRead);
            // One int is produced per 4 bytes, so 12 bytes give 3 and 8 bytes give 2.
            // Buffer.BlockCopy copies raw bytes, so the values take the machine's byte order,
            // while GLB stores them little-endian.
            var intData = new int[bytesToRead / 4];
            Buffer.BlockCopy(headerData, 0, intData, 0, headerData.Length);
            return intData;
        }
    }
}
