/*
 * Loads a glTF or GLB model and decodes its binary data into indices, floats, OpenTK vectors and
 * image streams. ReadGltfMetadata must run first: every data reader indexes GltfMetadata, and the
 * GLB branch also creates mGlbReader, which the buffers with a null URI depend on. Each read
 * resolves accessor, then buffer view, then buffer, then one of three byte sources: the GLB binary
 * chunk, a data URI embedded in the text, or an external file resolved against the model's folder.
 * All three sources end in ReadDataFromStream, which packs strided elements. Sparse substitutions
 * are then applied on top of the base values. Every Async method runs its synchronous counterpart
 * on the thread pool.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.IO;
    using Connecter.IO;
    using sybelio.IO;
    using OpenTK;

    internal class GltfFileReader
    {
        /// <summary>
        /// Every disk access goes through this abstraction, including reading the model itself and
        /// opening external buffer and image files.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Set only when the model is read as GLB. It stays null for .gltf files, and
        /// ReadDataFromBuffer(GltfBufferViewMetadata) uses that null to pick its branch.
        /// </summary>
        private GlbReader mGlbReader;

        /// <summary>
        /// Base folder for relative URIs and the boundary that GetContainedFilePath enforces.
        /// </summary>
        private DirectoryPath ContainedDirectoryPath
        {
            get
            {
                return FilePath.DirectoryPath;
            }
        }

        public FilePath FilePath { get; private set; }

        public GltfMetadata GltfMetadata { get; private set; }

        /// <summary>
        /// Null until the first ReadGltfMetadata call; that null check acts as the cache flag.
        /// </summary>
        public ReadGltfMetadataResult Result { get; private set; }

        public GltfFileReader(IFileSystem fileSystem, FilePath filePath)
        {
            mFileSystem = fileSystem;
            FilePath = filePath;
        }

        public ReadGltfMetadataResult ReadGltfMetadata()
        {
            // The file is parsed only once. Later calls return the cached Result even when it is a
            // failure.
            if (Result == null)
            {
                // Any extension that IsGLTF does not accept is treated as GLB.
                if (FilePath.FileExtension.IsGLTF())
                {
                    var buffer = mFileSystem.ReadFileBytes(FilePath.FullPath);
                    Result = GltfMetadataReader.Read(buffer);
                }
                else
                {
                    mGlbReader = new GlbReader(mFileSystem, FilePath);
                    Result = mGlbReader.Read();
                }

                // For the failure results built by ReadGltfMetadataResult's factories this is
                // null, so the data readers must not be called after a failed read.
                this.GltfMetadata = Result.GltfMetadata;
            }

            return Result;
        }

        public Task<ReadGltfMetadataResult> ReadGltfMetadataAsync()
        {
            // Runs on a pool thread and writes Result, GltfMetadata and mGlbReader when it
            // finishes.
            return Task.Run(() => ReadGltfMetadata());
        }

        /// <summary>
        /// Allocates Count times the component count as floats and reinterprets the raw bytes
        /// through BlockCopy, so the accessor's components must be 4-byte floats. For example, a
        /// VEC3 accessor with Count 4 gives 12 floats read from 48 bytes. An accessor with no
        /// buffer view yields an empty list, and its sparse data is not applied.
        /// </summary>
        public IReadOnlyList<float> ReadFloats(GltfAccessorMetadata accessorMetadata)
        {
            var results = new List<float>();

            int? bufferIndex = accessorMetadata.BufferView;
            if (bufferIndex.HasValue)
            {
                var floats = new float[accessorMetadata.Count * accessorMetadata.GetElementsCount()];
                var data = ReadDataFromBuffer(accessorMetadata.ToBufferSlice(), bufferIndex.Value);
                System.Buffer.BlockCopy(data, 0, floats, 0, data.Length);

                results.AddRange(floats);

                // Sparse values overwrite the base values at their indices, so they must be
                // applied after the base copy.
                if (accessorMetadata.Sparse != null)
                {
                    ReplaceSparsedFloats(accessorMetadata, results);
                }
            }

            return results;
        }

        /// <summary>
        /// Uses the primitive's Indices value as an index into Accessors, then widens each index to
        /// int. It returns an empty array when the primitive has no indices or the accessor has no
        /// buffer view. Any sparse data on the index accessor is not applied.
        /// </summary>
        public IReadOnlyList<int> ReadIndices(GltfPrimitiveMetadata primitiveMetadata)
        {
            int[] results = null;
            if(primitiveMetadata.Indices != null)
            {
                var accessorMetadata = GltfMetadata.Accessors[primitiveMetadata.Indices.Value];
                if(accessorMetadata.BufferView != null)
                {
                    var bufferViewIindex = accessorMetadata.BufferView.Value;
                    results = ReadIndicesCore(accessorMetadata.ToBufferSlice(), bufferViewIindex);
                }
            }

            return results ?? new int[0];
        }

        /// <summary>
        /// Same flow as ReadVector3s, but with four floats for each element.
        /// </summary>
        public IReadOnlyList<Vector4> ReadVector4s(GltfAccessorMetadata accessorMetadata)
        {
            int? bufferIndex = accessorMetadata.BufferView;
            if (bufferIndex.HasValue)
            {
                var results = ReadVector4sCore(accessorMetadata.ToBufferSlice(), bufferIndex.Value);
                if (accessorMetadata.Sparse != null)
                {
                    ReplaceSparsedVector4s(accessorMetadata, results);
                }

                return results;
            }

            return new Vector4[0];
        }

        /// <summary>
        /// Decodes the accessor into Vector3 values through ReadVector3sCore, then applies any
        /// sparse substitutions to that list. It returns an empty array when the accessor has no
        /// buffer view.
        /// </summary>
        public IReadOnlyList<Vector3> ReadVector3s(GltfAccessorMetadata accessorMetadata)
        {
            int? bufferIndex = accessorMetadata.BufferView;
            if (bufferIndex.HasValue)
            {
                var results = ReadVector3sCore(accessorMetadata.ToBufferSlice(), bufferIndex.Value);
                if (accessorMetadata.Sparse != null)
                {
                    ReplaceSparsedVector3s(accessorMetadata, results);
                }

                return results;
            }

            return new Vector3[0];
        }

        /// <summary>
        /// Builds the vectors from a flat float array. For example, a VEC2 accessor with Count 3
        /// gives 6 floats, and the loop pairs them as (0,1), (2,3) and (4,5).
        /// </summary>
        public IReadOnlyList<Vector2> ReadVector2s(GltfAccessorMetadata accessorMetadata)
        {
            var vectors = new List<Vector2>();

            int? bufferIndex = accessorMetadata.BufferView;
            if (bufferIndex.HasValue)
            {
                var numberOfElements = accessorMetadata.GetElementsCount();
                var data = ReadDataFromBuffer(accessorMetadata.ToBufferSlice(), bufferIndex.Value);
                // The float array is sized from Count, which is the number of accessor elements;
                // the byte data is sized from the slice.
                var results = new float[accessorMetadata.Count * numberOfElements];
                System.Buffer.BlockCopy(data, 0, results, 0, data.Length);

                var i = 0;

                for (var j = 0; j < results.Length; j += numberOfElements)
                {
                    var x = results[i++];
                    var y = results[i++];

                    vectors.Add(new Vector2(x, y));
                }

                if (accessorMetadata.Sparse != null)
                {
                    ReplaceSparsedVector2s(accessorMetadata, vectors);
                }
            }

            return vectors;
        }

        public Task<IReadOnlyList<int>> ReadIndicesAsync(GltfPrimitiveMetadata primitiveMetadata)
        {
            return Task.Run(() => ReadIndices(primitiveMetadata));
        }

        public Task<IReadOnlyList<Vector4>> ReadVector4sAsync(GltfAccessorMetadata accessorMetadata)
        {
            return Task.Run(() => ReadVector4s(accessorMetadata));
        }

        public Task<IReadOnlyList<Vector3>> ReadVector3sAsync(GltfAccessorMetadata accessorMetadata)
        {
            return Task.Run(() => ReadVector3s(accessorMetadata));
        }

        public Task<IReadOnlyList<Vector2>> ReadVector2sAsync(GltfAccessorMetadata accessorMetadata)
        {
            return Task.Run(() => ReadVector2s(accessorMetadata));
        }

        /// <summary>
        /// Picks the image source in this order: a buffer view when Uri is null (BufferView.Value
        /// then throws if that is also null), then a data URI, then a file next to the model. The
        /// caller owns the returned stream and must dispose it. Buffer view data is read on the
        /// pool through ReadDataFromBufferAsync.
        /// </summary>
        public async Task<Stream> GetImageDataStreamAsync(GltfImageMetadata imageMetadata)
        {
            if(imageMetadata.Uri == null)
            {
                var bufferViewIndex = imageMetadata.BufferView.Value;
                var bufferViewMetaData = GltfMetadata.BufferViews[bufferViewIndex];
                var data = await ReadDataFromBufferAsync(bufferViewMetaData);
                return new MemoryStream(data);
            }
            else if (GltfEmbedderDataReader.IsDataEmbedded(imageMetadata.Uri))
            {
                var data = await GltfEmbedderDataReader.ReadAsync(imageMetadata.Uri);
                return new MemoryStream(data);
            }
            else
            {
                // The URI is passed as it is here, while the synchronous version first converts
                // '/' separators.
                var path = GetContainedFilePath(imageMetadata.Uri);
                return mFileSystem.OpenFileStreamForReading(path);
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetImageDataStreamAsync; the caller disposes the returned
        /// stream.
        /// </summary>
        public Stream GetImageDataStream(GltfImageMetadata imageMetadata)
        {
            if (imageMetadata.Uri == null)
            {
                var bufferViewIndex = imageMetadata.BufferView.Value;
                var bufferViewMetaData = GltfMetadata.BufferViews[bufferViewIndex];
                return new MemoryStream(ReadDataFromBuffer(bufferViewMetaData));
            }
            else if (GltfEmbedderDataReader.IsDataEmbedded(imageMetadata.Uri))
            {
                return new MemoryStream(GltfEmbedderDataReader.Read(imageMetadata.Uri));
            }
            else
            {
                // glTF URIs use '/', so they are converted to the platform separator before being
                // resolved against the model's folder.
                var path = GetContainedFilePath(ProcessFilePathUri(imageMetadata.Uri));
                return mFileSystem.OpenFileStreamForReading(path);
            }
        }

        private byte[] ReadDataFromBuffer(GltfBufferSlice slice, int bufferViewIndex)
        {
            var bufferView = GltfMetadata.BufferViews[bufferViewIndex];

            return ReadDataFromBuffer(slice, bufferView);
        }

        /// <summary>
        /// Sizes the output as element count × components × component byte size. For example, 10
        /// VEC3 float elements give 10·3·4 = 120 bytes. The buffer's Uri then selects the byte
        /// source.
        /// </summary>
        private byte[] ReadDataFromBuffer(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata)
        {
            var buffer = GltfMetadata.Buffers[bufferViewMetadata.Buffer];
            var numberOfElements = slice.GetElementsCount();
            var elementSizeInBytes = slice.GetComponentTypeByteSize();

            var data = new byte[slice.ElementsCount * numberOfElements * elementSizeInBytes];
            ReadDataFromBuffer(slice, bufferViewMetadata, buffer.Uri, data);

            return data;
        }

        /// <summary>
        /// Returns the whole view as raw bytes. For GLB it copies ByteLength bytes from the binary
        /// chunk, starting at ByteOffset. Otherwise it builds a raw-byte slice at offset 0 covering
        /// ByteLength and goes through the general path, which also honours ByteStride.
        /// </summary>
        private byte[] ReadDataFromBuffer(GltfBufferViewMetadata bufferView)
        {
            var results = new byte[bufferView.ByteLength];
            byte[] buffer = null;

            if (mGlbReader != null)
            {
                buffer = mGlbReader.DataBuffers[bufferView.Buffer];
                System.Buffer.BlockCopy(buffer, bufferView.ByteOffset, results, 0, bufferView.ByteLength);
            }
            else
            {
                var slice = GltfBufferSlice.ForRawBytes(0, bufferView.ByteLength);
                results = ReadDataFromBuffer(slice, bufferView);
            }

            return results;
        }

        private Task<byte[]> ReadDataFromBufferAsync(GltfBufferViewMetadata bufferView)
        {
            return Task.Run(() => ReadDataFromBuffer(bufferView));
        }

        /// <summary>
        /// A null uri means the GLB binary chunk, which requires the model to have been read as
        /// GLB. Each source is wrapped in a stream so that all of them share ReadDataFromStream.
        /// </summary>
        private void ReadDataFromBuffer(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, string uri, byte[] data)
        {            
            if (uri == null)
            {
                using (var stream = new MemoryStream(mGlbReader.DataBuffers[bufferViewMetadata.Buffer]))
                {
                    ReadDataFromStream(slice, bufferViewMetadata, stream, data);
                }
            }
            else
            {
                // A data URI is decoded in full first; the slice is then read from the decoded
                // bytes.
                if (GltfEmbedderDataReader.IsDataEmbedded(uri))
                {
                    ReadDataFromEmbeddedBuffer(slice, bufferViewMetadata, uri, data);
                    return;
                }

                ReadDataFromFileBuffer(slice, bufferViewMetadata, uri, data);
            }
        }

        private void ReadDataFromFileBuffer(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, string uri, byte[] data)
        {
            // The path goes through the folder check before the file is opened, and the stream is
            // disposed once the slice is copied.
            var path = GetContainedFilePath(uri);
            using (var stream = mFileSystem.OpenFileStreamForReading(path))
            {
                ReadDataFromStream(slice, bufferViewMetadata, stream, data);
            }
        }

        private void ReadDataFromEmbeddedBuffer(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, string uri, byte[] data)
        {
            var bufferData = GltfEmbedderDataReader.Read(uri);
            using (var stream = new MemoryStream(bufferData))
            {
                ReadDataFromStream(slice, bufferViewMetadata, stream, data);
            }
        }

        /// <summary>
        /// Seeks to the view offset plus the slice offset; a view ByteOffset of 256 and a slice
        /// ByteOffset of 12 give position 268. Packed data is filled in a single Read.
        /// </summary>
        private void ReadDataFromStream(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, Stream stream, byte[] data)
        {
            stream.Position = bufferViewMetadata.ByteOffset + slice.ByteOffset;

            if (bufferViewMetadata.ByteStride != null)
            {
                ReadStridedDataFromStream(slice, bufferViewMetadata, stream, data);
                return;
            }

            stream.Read(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a strided block into a scratch array, then keeps only the element bytes from each
        /// stride.
        /// </summary>
        private void ReadStridedDataFromStream(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, Stream stream, byte[] data)
        {
            var stridedData = new byte[data.Length * bufferViewMetadata.ByteStride.Value];

            stream.Read(stridedData, 0, stridedData.Length);
            CopyStidedDataToNonStridedData(slice, bufferViewMetadata, data, stridedData);
        }

        /// <summary>
        /// For each element, copies GetSingleElementSizeInBytes bytes starting at z, then advances
        /// z by the stride. With 12-byte VEC3 floats and a stride of 20, source bytes 0–11 and
        /// 20–31 become output bytes 0–11 and 12–23.
        /// </summary>
        private void CopyStidedDataToNonStridedData(GltfBufferSlice slice, GltfBufferViewMetadata bufferViewMetadata, byte[] data, byte[] nonStidedData)
        {
            var j = 0;
            var z = 0;

            for (var i = 0; i < slice.ElementsCount; i++)
            {
                for (var k = 0; k < slice.GetSingleElementSizeInBytes(); k++)
                {
                    data[j++] = nonStidedData[z + k];
                }

                z += bufferViewMetadata.ByteStride.Value;
            }
        }

        /// <summary>
        /// Reads the sparse indices and values, then writes value i at position indices[i]. For
        /// example, indices [2,5] with values [a,b] set result[2]=a and result[5]=b. An index
        /// outside the list makes the List indexer throw.
        /// </summary>
        private void ReplaceSparsedFloats(GltfAccessorMetadata accessorMetadata, List<float> result)
        {
            var sparse = accessorMetadata.Sparse;
            var indices = ReadIndicesForSparsedData(sparse);

            // The values slice takes its element count from sparse.Count and its component type
            // from the accessor, with one scalar for each index.
            var slice = new GltfBufferSlice(
                sparse.Values.ByteOffset,
                sparse.Count,
                GltfElementDataType.SCALAR,
                accessorMetadata.ComponentType);

            var floats = ReadFloatsCore(slice, sparse.Values.BufferView);

            for (var i = 0; i < indices.Length; i++)
            {
                var index = indices[i];
                result[index] = floats[i];
            }
        }

        /// <summary>
        /// Same substitution as ReplaceSparsedFloats, with VEC2 values read from the sparse values
        /// buffer view.
        /// </summary>
        private void ReplaceSparsedVector2s(GltfAccessorMetadata accessorMetadata, List<Vector2> vectors)
        {
            var sparse = accessorMetadata.Sparse;
            var indices = ReadIndicesForSparsedData(sparse);

            var slice = new GltfBufferSlice(
                sparse.Values.ByteOffset,
                sparse.Count,
                GltfElementDataType.VEC2,
                accessorMetadata.ComponentType);

            var sparsedVectors = ReadVector2sCore(slice, sparse.Values.BufferView);

            for (var i = 0; i < indices.Length; i++)
            {
                var index = indices[i];
                vectors[index] = sparsedVectors[i];
            }
        }

        /// <summary>
        /// Same substitution as ReplaceSparsedFloats, with VEC3 values.
        /// </summary>
        private void ReplaceSparsedVector3s(GltfAccessorMetadata accessorMetadata, List<Vector3> vectors)
        {
            var sparse = accessorMetadata.Sparse;
            var indices = ReadIndicesForSparsedData(sparse);

            var slice = new GltfBufferSlice(
                sparse.Values.ByteOffset,
                sparse.Count,
                GltfElementDataType.VEC3,
                accessorMetadata.ComponentType);

            var sparsedVectors = ReadVector3sCore(slice, sparse.Values.BufferView);

            for (var i = 0; i < indices.Length; i++)
            {
                var index = indices[i];
                vectors[index] = sparsedVectors[i];
            }
        }

        /// <summary>
        /// Same substitution as ReplaceSparsedFloats, with VEC4 values.
        /// </summary>
        private void ReplaceSparsedVector4s(GltfAccessorMetadata accessorMetadata, List<Vector4> vectors)
        {
            var sparse = accessorMetadata.Sparse;
            var indices = ReadIndicesForSparsedData(sparse);

            var slice = new GltfBufferSlice(
                sparse.Values.ByteOffset,
                sparse.Count,
                GltfElementDataType.VEC4,
                accessorMetadata.ComponentType);

            var sparsedVectors = ReadVector4sCore(slice, sparse.Values.BufferView);

            for (var i = 0; i < indices.Length; i++)
            {
                var index = indices[i];
                vectors[index] = sparsedVectors[i];
            }
        }

        /// <summary>
        /// Sparse indices are scalars whose component type is cast from the sparse block to the
        /// element component enum, so they decode through the same path as primitive indices.
        /// </summary>
        private int[] ReadIndicesForSparsedData(GltfAccessorSparse sparse)
        {
            var indicesSlice = new GltfBufferSlice(
                sparse.Indices.ByteOffset,
                sparse.Count,
                GltfElementDataType.SCALAR,
                (GltfElementComponentDataType)sparse.Indices.ComponentType);

            return ReadIndicesCore(indicesSlice, sparse.Indices.BufferView);
        }

        private int[] ReadIndicesCore(GltfBufferSlice slice, int bufferViewIndex)
        {
            var data = ReadDataFromBuffer(slice, bufferViewIndex);

            return GetIndicesFromRawData(slice, data);
        }

        /// <summary>
        /// Widens every supported component type to int. BYTE and UNSIGNED_BYTE both copy the byte
        /// values 0–255. SHORT, UNSIGNED_SHORT and UNSIGNED_INT are reinterpreted through BlockCopy
        /// into a typed array first. Any other component type leaves every index at 0.
        /// </summary>
        private int[] GetIndicesFromRawData(GltfBufferSlice slice, byte[] data)
        {
            var indices = new int[slice.ElementsCount];

            switch (slice.ElementComponentType)
            {
                case GltfElementComponentDataType.BYTE:
                    {
                        for (var i = 0; i < data.Length; i++)
                        {
                            indices[i] = data[i];
                        }

                        break;
                    }
                case GltfElementComponentDataType.UNSIGNED_BYTE:
                    {
                        for (var i = 0; i < data.Length; i++)
                        {
                            indices[i] = data[i];
                        }

                        break;
                    }
                case GltfElementComponentDataType.SHORT:
                    {
                        var convertedData = new short[slice.ElementsCount];
                        System.Buffer.BlockCopy(data, 0, convertedData, 0, data.Length);

                        for (var i = 0; i < indices.Length; i++)
                        {
                            indices[i] = convertedData[i];
                        }

                        break;
                    }
                case GltfElementComponentDataType.UNSIGNED_SHORT:
                    {
                        var convertedData = new ushort[slice.ElementsCount];
                        System.Buffer.BlockCopy(data, 0, convertedData, 0, data.Length);

                        for (var i = 0; i < indices.Length; i++)
                        {
                            indices[i] = convertedData[i];
                        }

                        break;
                    }
                case GltfElementComponentDataType.UNSIGNED_INT:
                    {
                        var convertedData = new uint[slice.ElementsCount];
                        System.Buffer.BlockCopy(data, 0, convertedData, 0, data.Length);

                        for (var i = 0; i < indices.Length; i++)
                        {
                            // A uint above int.MaxValue wraps to a negative int under this cast.
                            indices[i] = (int)convertedData[i];
                        }

                        break;
                    }
            }

            return indices;
        }

        /// <summary>
        /// Returns a flat float array of ElementsCount times the component count; the raw bytes
        /// must be 4-byte floats.
        /// </summary>
        private float[] ReadFloatsCore(GltfBufferSlice slice, int bufferViewIndex)
        { 
            var results = new float[slice.ElementsCount * slice.GetElementsCount()]; 
            var data = ReadDataFromBuffer(slice, bufferViewIndex);
            System.Buffer.BlockCopy(data, 0, results, 0, data.Length);

            return results;
        }

        /// <summary>
        /// Returns a List rather than an array so the sparse replacement can assign into it by
        /// index.
        /// </summary>
        private List<Vector2> ReadVector2sCore(GltfBufferSlice slice, int bufferViewIndex)
        {
            var vectors = new List<Vector2>();

            var numberOfElements = slice.GetElementsCount();
            var data = ReadDataFromBuffer(slice, bufferViewIndex);

            var results = new float[slice.ElementsCount * numberOfElements];
            System.Buffer.BlockCopy(data, 0, results, 0, data.Length);

            var i = 0;

            for (var j = 0; j < results.Length; j += numberOfElements)
            {
                var x = results[i++];
                var y = results[i++];

                vectors.Add(new Vector2(x, y));
            }

            return vectors;
        }

        /// <summary>
        /// Groups the flat floats in threes: two elements become [x0,y0,z0,x1,y1,z1], read as two
        /// vectors.
        /// </summary>
        private List<Vector3> ReadVector3sCore(GltfBufferSlice slice, int bufferViewIndex)
        {
            var vectors = new List<Vector3>();

            var numberOfElements = slice.GetElementsCount();
            var data = ReadDataFromBuffer(slice, bufferViewIndex);

            var results = new float[slice.ElementsCount * numberOfElements];
            System.Buffer.BlockCopy(data, 0, results, 0, data.Length);

            var i = 0;

            for (var j = 0; j < results.Length; j += numberOfElements)
            {
                var x = results[i++];
                var y = results[i++];
                var z = results[i++];

                vectors.Add(new Vector3(x, y, z));
            }

            return vectors;
        }

        /// <summary>
        /// Groups the flat floats in fours into x, y, z and w.
        /// </summary>
        private List<Vector4> ReadVector4sCore(GltfBufferSlice slice, int bufferViewIndex)
        {
            var vectors = new List<Vector4>();

            var numberOfElements = slice.GetElementsCount();
            var data = ReadDataFromBuffer(slice, bufferViewIndex);

            var results = new float[slice.ElementsCount * numberOfElements];
            System.Buffer.BlockCopy(data, 0, results, 0, data.Length);

            var i = 0;

            for (var j = 0; j < results.Length; j += numberOfElements)
            {
                var x = results[i++];
                var y = results[i++];
                var z = results[i++];
                var w = results[i++];

                vectors.Add(new Vector4(x, y, z, w));
            }

            return vectors;
        }

        private string ProcessFilePathUri(string uri)
        {
            return uri.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Resolves uri against the model's folder, normalizes both paths with GetFullPath, and
        /// requires the result to start with the base path, compared case-insensitively. The
        /// trailing separator stops a sibling such as "models2" from matching the base "models".
        /// For a model at /data/models/car.gltf, the uri "../x.bin" resolves to /data/x.bin and
        /// throws InvalidDataException. An empty directory falls back to the current directory.
        /// </summary>
        private FilePath GetContainedFilePath(string uri)
        {
            var path = ContainedDirectoryPath.GetFilePath(uri);
            var baseDirectory = Path.GetDirectoryName(FilePath.FullPath);
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(path.FullPath);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The referenced file lies outside the model's folder.");
            }

            return path;
        }
    }
}
