/*
 * Bundles one drawable piece of a mesh: its material, GPU vertex buffer, CPU-side positions and
 * whether texture coordinates exist. The chunk disposes whatever material it holds at disposal
 * time, including one assigned later through the setter, and its vertex buffer; either is skipped
 * when null.
 */
using System;
using System.Collections.Generic;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal class GltfMeshChunk : IDisposable
	{
		public IMaterial Material { get; set; }

		public IGLVertexBuffer VertexBuffer { get; private set; }

		public IReadOnlyList<Vector3> Vertices { get; private set; }

		public bool HasTexCoords { get; private set; }

		public GltfMeshChunk(IMaterial material, IGLVertexBuffer vertexBuffer, IReadOnlyList<Vector3> vertices, bool hasTexCoords)
		{
			Material = material;
			Vertices = vertices;
			VertexBuffer = vertexBuffer;
			HasTexCoords = hasTexCoords;
		}

		public void Dispose()
		{
			Material?.Dispose();

			VertexBuffer?.Dispose();

			GC.SuppressFinalize(this);
		}
	}
}
