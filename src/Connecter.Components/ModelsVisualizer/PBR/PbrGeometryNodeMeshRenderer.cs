/*
 * Draws one mesh of a geometry node with the PBR shader program. The vertex buffer is built once
 * in the constructor from the mesh's indices and attribute slots. Each Render call first sets the
 * mesh's material and its node's current world matrix on the shared program, then draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Components.ModelsVisualizer.Assimp;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer.PBR
{
	internal class PbrGeometryNodeMeshRenderer : IDisposable
	{
		private GLVertexBuffer mVertexBuffer;
		private readonly ICommonShaderProgram mCommonShaderProgram;
		private readonly ActorMesh mActorMesh;

		public PbrGeometryNodeMeshRenderer(ActorMesh actorMesh, ICommonShaderProgram commonShaderProgram)
		{
			mActorMesh = actorMesh;
			mCommonShaderProgram = commonShaderProgram;
			mVertexBuffer = new GLVertexBuffer(mActorMesh.PrimitiveType, BufferUsageHint.StaticDraw,
				mActorMesh.Indices,
				CreateSlots());
		}

		public void Render()
		{
			mCommonShaderProgram.SetMaterial(mActorMesh.Material);
			// Read on every call, so moving the node changes where the mesh draws without
			// rebuilding the buffer.
			mCommonShaderProgram.SetModelToWorldMatrix(mActorMesh.GeometryNode.LocalToWorldMatrix);
			mVertexBuffer.Render();
		}

		/// <summary>
		/// Positions always go in slot 0, normals in slot 1 and texture coordinates in slot 2, the
		/// last two only when present. The indices stay fixed, so a missing normals slot does not
		/// shift texture coordinates down to 1.
		/// </summary>
		private GLVertexBufferSlot[] CreateSlots()
		{
			var slots = new List<GLVertexBufferSlot>();

			var positions = mActorMesh.Vertices.Select(v => v.Position).ToArray();
			slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, positions));

			if (mActorMesh.Normals.Any())
			{
				slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, mActorMesh.Normals));
			}

			if (mActorMesh.TextureCoords.Any())
			{
				slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, 2, mActorMesh.TextureCoords));
			}

			return slots.ToArray();
		}

		public void Dispose()
		{
			mVertexBuffer.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
