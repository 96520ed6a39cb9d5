/*
 * Wraps one Assimp mesh that belongs to a GeometryNode. At construction it copies the mesh's
 * indices, normals and first texture-coordinate channel into OpenTK-typed lists, and it takes the
 * vertex list from the caller. A material and renderers are attached afterwards through
 * AssignMaterial, AddRenderer and SetActiveRenderer. Scene and MaterialIndex are read through
 * GeometryNode and Mesh on each access, so both must have been set.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.Graphics;
using global::Assimp;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Represents a mesh of an actor
    /// </summary>
    class ActorMesh
    {
        public GeometryNode GeometryNode
        {
            get;
            private set;
        }

        public Scene Scene
        {
            get
            {
                return GeometryNode.Scene;
            }
        }

        public Mesh Mesh
        {
            get;
            private set;
        }

        public bool HasTexCoords
        {
            get
            {
                // Recomputed on every access; it is true only when channel 0 yielded at least one
                // coordinate.
                return TextureCoords.Any();
            }
        }

        public IMaterial Material
        {
            get;
            private set;
        }

        public IMeshRenderer ActiveRenderer
        {
            get;
            private set;
        }

        public IReadOnlyList<int> Indices
        {
            get;
            private set;
        }

        public IReadOnlyList<Vertex> Vertices
        {
            get;
            private set;
        }

        public IReadOnlyList<Vector3> Normals
        {
            get;
            private set;
        }

        public IReadOnlyList<Vector2> TextureCoords
        {
            get;
            private set;
        }

        public IReadOnlyList<IMeshRenderer> Renderers
        {
            get { return mRenderers; }
        }

        public OpenTK.Graphics.OpenGL.PrimitiveType PrimitiveType
        {
            get;
            private set;
        }

        public int MaterialIndex
        {
            // Comes from the Assimp mesh and is independent of Material, which stays null and
            // leaves HasMaterial false until AssignMaterial gets a non-null value.
            get { return Mesh.MaterialIndex; }
        }

        public bool HasMaterial
        {
            get { return Material != null; }
        }

        /// <summary>
        /// Renderers returns this same list, so later AddRenderer calls are visible through it.
        /// </summary>
        private readonly List<IMeshRenderer> mRenderers = new List<IMeshRenderer>();

        public ActorMesh(GeometryNode geometryNode, Mesh assimpMesh, IReadOnlyList<Vertex> vertices)
        {
            GeometryNode = geometryNode;
            Mesh = assimpMesh;
            PrimitiveType = Mesh.PrimitiveType.GetPrimitiveType();
            Indices = Mesh.GetIndices().ToList();
            Normals = Mesh.Normals.ToOpenTKVector3List();
            // Only channel 0 is read, and any further texture-coordinate channels of the mesh are
            // ignored.
            TextureCoords = Mesh.TextureCoordinateChannels[0].ToOpenTKVector2List();
            // The vertices are not derived from the Assimp mesh here; the caller supplies them
            // ready-made.
            Vertices = vertices;
        }

        public void AssignMaterial(IMaterial material)
        {
            Material = material;
        }

        public void AddRenderer(IMeshRenderer renderer)
        {
            mRenderers.Add(renderer);
        }

        public void SetActiveRenderer(IMeshRenderer renderer)
        {
            ActiveRenderer = renderer;
        }
    }
}
