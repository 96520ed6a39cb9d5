// Stand-in for AssimpNet: the importer context, its settings and errors. Importing hands the
// file to the native assimp library (libassimp.so.5) and copies the result into managed classes.
using System;
using System.Collections.Generic;
using System.IO;
using Assimp.Configs;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps
    {
        None = 0x0,
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        MakeLeftHanded = 0x4,
        Triangulate = 0x8,
        RemoveComponent = 0x10,
        GenerateNormals = 0x20,
        GenerateSmoothNormals = 0x40,
        SplitLargeMeshes = 0x80,
        PreTransformVertices = 0x100,
        LimitBoneWeights = 0x200,
        ValidateDataStructure = 0x400,
        ImproveCacheLocality = 0x800,
        RemoveRedundantMaterials = 0x1000,
        FixInFacingNormals = 0x2000,
        SortByPrimitiveType = 0x8000,
        FindDegenerates = 0x10000,
        FindInvalidData = 0x20000,
        GenerateUVCoords = 0x40000,
        TransformUVCoords = 0x80000,
        FindInstances = 0x100000,
        OptimizeMeshes = 0x200000,
        OptimizeGraph = 0x400000,
        FlipUVs = 0x800000,
        FlipWindingOrder = 0x1000000,
        SplitByBoneCount = 0x2000000,
        Debone = 0x4000000,
    }

    public static class PostProcessPreset
    {
        public static PostProcessSteps TargetRealTimeMaximumQuality
        {
            get
            {
                return PostProcessSteps.CalculateTangentSpace | PostProcessSteps.GenerateSmoothNormals
                    | PostProcessSteps.JoinIdenticalVertices | PostProcessSteps.ImproveCacheLocality
                    | PostProcessSteps.LimitBoneWeights | PostProcessSteps.RemoveRedundantMaterials
                    | PostProcessSteps.SplitLargeMeshes | PostProcessSteps.Triangulate
                    | PostProcessSteps.GenerateUVCoords | PostProcessSteps.SortByPrimitiveType
                    | PostProcessSteps.FindDegenerates | PostProcessSteps.FindInvalidData
                    | PostProcessSteps.FindInstances | PostProcessSteps.ValidateDataStructure
                    | PostProcessSteps.OptimizeMeshes;
            }
        }
    }

    public class AssimpException : Exception
    {
        public AssimpException() { }

        public AssimpException(string message) : base(message) { }

        public AssimpException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class AssimpContext : IDisposable
    {
        private readonly Dictionary<string, PropertyConfig> mConfigs = new Dictionary<string, PropertyConfig>();

        public void SetConfig(PropertyConfig config)
        {
            if (config != null)
            {
                mConfigs[config.Name] = config;
            }
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file and AssimpException when the native
        /// importer fails.
        /// </summary>
        public Scene ImportFile(string file, PostProcessSteps postProcessFlags)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Cannot import a file that does not exist", file);
            }

            return Import(store => NativeMethods.aiImportFileExWithProperties(file, (uint)postProcessFlags, IntPtr.Zero, store));
        }

        /// <summary>
        /// formatHint is the file extension (without dot) that tells the importer the format.
        /// </summary>
        public Scene ImportFileFromStream(Stream stream, PostProcessSteps postProcessFlags, string formatHint = null)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }

            var hint = formatHint == null ? string.Empty : formatHint.TrimStart('.');
            return Import(store => NativeMethods.aiImportFileFromMemoryWithProperties(data, (uint)data.Length, (uint)postProcessFlags, hint, store));
        }

        public void Dispose()
        {
            mConfigs.Clear();
        }

        private Scene Import(Func<IntPtr, IntPtr> importCall)
        {
            var store = NativeMethods.aiCreatePropertyStore();
            try
            {
                foreach (var config in mConfigs.Values)
                {
                    config.ApplyValue(store);
                }

                var nativeScene = importCall(store);
                if (nativeScene == IntPtr.Zero)
                {
                    throw new AssimpException("Error importing file: " + NativeMethods.GetErrorString());
                }

                try
                {
                    return SceneReader.Read(nativeScene);
                }
                finally
                {
                    NativeMethods.aiReleaseImport(nativeScene);
                }
            }
            finally
            {
                NativeMethods.aiReleasePropertyStore(store);
            }
        }
    }
}
