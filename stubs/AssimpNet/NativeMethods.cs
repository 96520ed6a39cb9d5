// Stand-in for AssimpNet: the calls into the native assimp C API and the layouts of the structs
// it returns (assimp 5.2, 64-bit; from the library's public headers).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp
{
    internal static class NativeMethods
    {
        private const string Library = "libassimp.so.5";

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiImportFileExWithProperties([MarshalAs(UnmanagedType.LPStr)] string file, uint flags, IntPtr fileIO, IntPtr props);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiImportFileFromMemoryWithProperties(byte[] buffer, uint length, uint flags, [MarshalAs(UnmanagedType.LPStr)] string hint, IntPtr props);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiReleaseImport(IntPtr scene);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr aiGetErrorString();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr aiCreatePropertyStore();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiReleasePropertyStore(IntPtr store);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void aiSetImportPropertyFloat(IntPtr store, [MarshalAs(UnmanagedType.LPStr)] string name, float value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aiGetMaterialColor(IntPtr material, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, out Color4D color);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aiGetMaterialFloatArray(IntPtr material, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, out float value, IntPtr max);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aiGetMaterialString(IntPtr material, [MarshalAs(UnmanagedType.LPStr)] string key, uint type, uint index, ref AiString value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint aiGetMaterialTextureCount(IntPtr material, int type);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int aiGetMaterialTexture(IntPtr material, int type, uint index, ref AiString path,
            out int mapping, out uint uvIndex, out float blend, out int op, [Out] int[] mapMode, out uint flags);

        public const int AiReturnSuccess = 0;

        public static string GetErrorString()
        {
            var ptr = aiGetErrorString();
            return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(ptr);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiString
        {
            public uint Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] Data;

            public string GetString()
            {
                if (Data == null || Length == 0)
                {
                    return string.Empty;
                }
                return Encoding.UTF8.GetString(Data, 0, (int)Math.Min(Length, (uint)Data.Length));
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiScene
        {
            public uint Flags;
            public IntPtr RootNode;
            public uint NumMeshes;
            public IntPtr Meshes;
            public uint NumMaterials;
            public IntPtr Materials;
            public uint NumAnimations;
            public IntPtr Animations;
            public uint NumTextures;
            public IntPtr Textures;
            public uint NumLights;
            public IntPtr Lights;
            public uint NumCameras;
            public IntPtr Cameras;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiNode
        {
            public AiString Name;
            public Matrix4x4 Transformation;
            public IntPtr Parent;
            public uint NumChildren;
            public IntPtr Children;
            public uint NumMeshes;
            public IntPtr Meshes;
            public IntPtr MetaData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiMesh
        {
            public uint PrimitiveTypes;
            public uint NumVertices;
            public uint NumFaces;
            public IntPtr Vertices;
            public IntPtr Normals;
            public IntPtr Tangents;
            public IntPtr Bitangents;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] Colors;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] TextureCoords;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public uint[] NumUVComponents;
            public IntPtr Faces;
            public uint NumBones;
            public IntPtr Bones;
            public uint MaterialIndex;
            public AiString Name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiFace
        {
            public uint NumIndices;
            public IntPtr Indices;
        }

        /// <summary>
        /// With the armature fields of the default build (ASSIMP_BUILD_NO_ARMATUREPOPULATE_PROCESS
        /// unset).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AiBone
        {
            public AiString Name;
            public uint NumWeights;
            public IntPtr Armature;
            public IntPtr Node;
            public IntPtr Weights;
            public Matrix4x4 OffsetMatrix;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiVertexWeight
        {
            public uint VertexId;
            public float Weight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiTexture
        {
            public uint Width;
            public uint Height;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public byte[] FormatHint;
            public IntPtr Data;
            public AiString Filename;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiAnimation
        {
            public AiString Name;
            public double Duration;
            public double TicksPerSecond;
            public uint NumChannels;
            public IntPtr Channels;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiNodeAnim
        {
            public AiString NodeName;
            public uint NumPositionKeys;
            public IntPtr PositionKeys;
            public uint NumRotationKeys;
            public IntPtr RotationKeys;
            public uint NumScalingKeys;
            public IntPtr ScalingKeys;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiVectorKey
        {
            public double Time;
            public Vector3D Value;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiQuatKey
        {
            public double Time;
            public Quaternion Value;
        }
    }
}
