// Stand-in for AssimpNet: the managed scene graph filled from the native aiScene.
using System.Collections.Generic;
using System.Linq;

namespace Assimp
{
    public class Scene
    {
        public Node RootNode { get; set; }

        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public bool HasMeshes { get { return Meshes.Count > 0; } }

        public List<Material> Materials { get; } = new List<Material>();
        public int MaterialCount { get { return Materials.Count; } }

        public List<EmbeddedTexture> Textures { get; } = new List<EmbeddedTexture>();
        public int TextureCount { get { return Textures.Count; } }
        public bool HasTextures { get { return Textures.Count > 0; } }

        public List<Animation> Animations { get; } = new List<Animation>();

        /// <summary>
        /// Drops the node tree and every mesh, material, texture and animation.
        /// </summary>
        public void Clear()
        {
            RootNode = null;
            Meshes.Clear();
            Materials.Clear();
            Textures.Clear();
            Animations.Clear();
        }
    }

    public class Node
    {
        public string Name { get; set; }

        public Matrix4x4 Transform { get; set; }

        public Node Parent { get; private set; }

        public List<Node> Children { get; } = new List<Node>();
        public int ChildCount { get { return Children.Count; } }

        /// <summary>
        /// Indices into Scene.Meshes.
        /// </summary>
        public List<int> MeshIndices { get; } = new List<int>();
        public bool HasMeshes { get { return MeshIndices.Count > 0; } }

        public Node(string name, Node parent)
        {
            Name = name;
            Parent = parent;
        }
    }

    [System.Flags]
    public enum PrimitiveType
    {
        Point = 0x1,
        Line = 0x2,
        Triangle = 0x4,
        Polygon = 0x8,
    }

    public class Face
    {
        public List<int> Indices { get; } = new List<int>();
        public int IndexCount { get { return Indices.Count; } }
    }

    public class Mesh
    {
        public const int MaxTextureCoordinateChannels = 8;
        public const int MaxVertexColorChannels = 8;

        public string Name { get; set; }

        public PrimitiveType PrimitiveType { get; set; }

        public int MaterialIndex { get; set; }

        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public int VertexCount { get { return Vertices.Count; } }

        public List<Vector3D> Normals { get; } = new List<Vector3D>();
        public bool HasNormals { get { return Normals.Count > 0; } }

        public List<Face> Faces { get; } = new List<Face>();

        public List<Color4D>[] VertexColorChannels { get; } = CreateChannels<Color4D>(MaxVertexColorChannels);

        /// <summary>
        /// UVW per vertex.
        /// </summary>
        public List<Vector3D>[] TextureCoordinateChannels { get; } = CreateChannels<Vector3D>(MaxTextureCoordinateChannels);

        public List<Bone> Bones { get; } = new List<Bone>();

        public bool HasVertexColors(int channelIndex)
        {
            return channelIndex >= 0 && channelIndex < MaxVertexColorChannels && VertexColorChannels[channelIndex].Count > 0;
        }

        public bool HasTextureCoords(int channelIndex)
        {
            return channelIndex >= 0 && channelIndex < MaxTextureCoordinateChannels && TextureCoordinateChannels[channelIndex].Count > 0;
        }

        /// <summary>
        /// The indices of all faces one after the other; null when the mesh has no faces.
        /// </summary>
        public int[] GetIndices()
        {
            if (Faces.Count == 0)
            {
                return null;
            }
            return Faces.SelectMany(f => f.Indices).ToArray();
        }

        private static List<T>[] CreateChannels<T>(int count)
        {
            var channels = new List<T>[count];
            for (var i = 0; i < count; i++)
            {
                channels[i] = new List<T>();
            }
            return channels;
        }
    }

    public struct VertexWeight
    {
        public int VertexID;
        public float Weight;

        public VertexWeight(int vertexID, float weight)
        {
            VertexID = vertexID;
            Weight = weight;
        }
    }

    public class Bone
    {
        public string Name { get; set; }

        /// <summary>
        /// From mesh space to the bone's local space in bind pose.
        /// </summary>
        public Matrix4x4 OffsetMatrix { get; set; }

        public List<VertexWeight> VertexWeights { get; } = new List<VertexWeight>();
    }

    public struct Texel
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;
    }

    /// <summary>
    /// A texture stored inside the model file. Compressed textures keep the file bytes (png,
    /// jpg...) with the extension as format hint; others are Width x Height texels.
    /// </summary>
    public class EmbeddedTexture
    {
        public bool IsCompressed { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }

        public string CompressedFormatHint { get; set; }
        public byte[] CompressedData { get; set; }
        public bool HasCompressedData { get { return CompressedData != null && CompressedData.Length > 0; } }

        public Texel[] NonCompressedData { get; set; }
    }

    public struct VectorKey
    {
        public double Time;
        public Vector3D Value;

        public VectorKey(double time, Vector3D value)
        {
            Time = time;
            Value = value;
        }
    }

    public struct QuaternionKey
    {
        public double Time;
        public Quaternion Value;

        public QuaternionKey(double time, Quaternion value)
        {
            Time = time;
            Value = value;
        }
    }

    /// <summary>
    /// The keyframes that move one node.
    /// </summary>
    public class NodeAnimationChannel
    {
        public string NodeName { get; set; }

        public List<VectorKey> PositionKeys { get; } = new List<VectorKey>();
        public bool HasPositionKeys { get { return PositionKeys.Count > 0; } }

        public List<QuaternionKey> RotationKeys { get; } = new List<QuaternionKey>();
        public bool HasRotationKeys { get { return RotationKeys.Count > 0; } }

        public List<VectorKey> ScalingKeys { get; } = new List<VectorKey>();
        public bool HasScalingKeys { get { return ScalingKeys.Count > 0; } }
    }

    public class Animation
    {
        public string Name { get; set; }

        public double DurationInTicks { get; set; }

        /// <summary>
        /// 0 when the file does not say.
        /// </summary>
        public double TicksPerSecond { get; set; }

        public List<NodeAnimationChannel> NodeAnimationChannels { get; } = new List<NodeAnimationChannel>();
    }
}
