/*
 * Groups a glTF mesh's drawable chunks and its morph weights. Weights starts as an empty array,
 * chunks are exposed read-only, and disposing the mesh disposes every chunk in the order it was
 * added.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal class GltfMesh : IDisposable
	{
		private readonly List<GltfMeshChunk> mChunks = new List<GltfMeshChunk>();

		public IReadOnlyList<GltfMeshChunk> Chunks { get { return mChunks; } }

		public float[] Weights { get; set; }

		public GltfMesh()
		{
			Weights = new float[0];
		}

		public void AddChunk(GltfMeshChunk chunk)
		{
			mChunks.Add(chunk);
		}

		public void Dispose()
		{
			foreach (var chunk in mChunks)
			{
				chunk.Dispose();
			}

			GC.SuppressFinalize(this);
		}
	}
}
