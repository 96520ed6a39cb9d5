/*
 * Holds one Assimp mesh of a geometry node with its data converted for OpenTK. The constructor
 * turns the primitive type into a draw mode and copies the indices, normals and first
 * texture-coordinate channel into lists, while the vertices arrive already built. Material and
 * renderer start unset and are filled later through the two assign methods.
 */
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
	internal class ActorMesh
	{
		public GeometryNode GeometryNode { get; private set; }
		public Scene Scene => GeometryNode.Scene;
		public Mesh Mesh { get; private set; }
		public GLMaterial Material { get; private set; }
		public IMeshRenderer MeshRenderer { get; private set; }
		public IReadOnlyList<int> Indices { get; private set; }
		public IReadOnlyList<Vertex> Vertices { get; private set; }
		public IReadOnlyList<Vector3> Normals { get; private set; }
		public IReadOnlyList<Vector2> TextureCoords { get; private set; }
		public BeginMode Mode { get; private set; }
		public int MaterialIndex => Mesh.MaterialIndex;
		/// <summary>
		/// True only after AssignMaterial has been given a non-null material.
		/// </summary>
		public bool HasMaterial => Material != null;

		public ActorMesh(GeometryNode geometryNode, Mesh assimpMesh, IReadOnlyList<Vertex> vertices)
		{
			GeometryNode = geometryNode;
			Mesh = assimpMesh;
			Mode = Mesh.PrimitiveType.ToOpenTKBeginMode();
			Indices = Mesh.GetIndices().ToList();
			Normals = Mesh.Normals.ToOpenTKVector3List();
			// Only channel 0 is read; any further UV channels of the mesh are not converted.
			TextureCoords = Mesh.TextureCoordinateChannels[0].ToOpenTKVector2List();
			Vertices = vertices;
		}

		public void AssignMaterial(GLMaterial material)
		{
			Material = material;
		}

		public void AssignRenderer(IMeshRenderer renderer)
		{
			MeshRenderer = renderer;
		}
	}
}
