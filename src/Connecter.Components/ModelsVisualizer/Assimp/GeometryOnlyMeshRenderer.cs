/*
 * Draws an ActorMesh from its stored vertex positions only. Initialize uploads the mesh indices
 * and positions into one static vertex buffer, adding normals and texture coordinates when the
 * mesh has them. Render then draws that buffer with the local-to-world matrix of the mesh's
 * geometry node. Initialize must run before Render, which uses the buffer it creates. Update does
 * nothing, so the drawn shape does not change over time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assimp;
using Sybelio.OpenGL;
using OpenTK.Graphics.OpenGL;
using Connecter.Components;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
	internal class GeometryOnlyMeshRenderer : IMeshRenderer, IDisposable
	{
		GLVertexBuffer mVertexBuffer;

		ShaderProgramsManager mShaderProgramsManager;
		readonly IModelRenderingSettings mModelRenderingSettings;
		readonly ActorMesh mActorMesh;

		public MeshRendererType Type => MeshRendererType.Geometry;

		public GeometryOnlyMeshRenderer(ShaderProgramsManager shaderProgramsManager, IModelRenderingSettings modelRenderingSettings, ActorMesh actorMesh)
		{
			mActorMesh = actorMesh;
			mShaderProgramsManager = shaderProgramsManager;
			mModelRenderingSettings = modelRenderingSettings;
		}

		public void Initialize()
		{
			// StaticDraw because this class uploads the data once here and never rewrites it.
			mVertexBuffer = new GLVertexBuffer(mActorMesh.PrimitiveType, BufferUsageHint.StaticDraw, mActorMesh.Indices, CreateSlots());
		}

		public void Update(int timeValue)
		{
		}

		public void Render(SceneContext sceneContext, int timeValue)
		{
			// Wireframe mode draws in one flat color. Every other mode uses Phong, and
			// Flat passes true for the flat-shading flag.
			if (ModelRenderingSettingsParams.ShadingMode(mModelRenderingSettings) == ShadingMode.Wireframe)
				mShaderProgramsManager.RenderWithSolidColorShader(sceneContext, mVertexBuffer, ModelRenderingSettingsParams.WireframeColor(mModelRenderingSettings).ToOpenTKColor(), mActorMesh.GeometryNode.LocalToWorldMatrix);
			else
				mShaderProgramsManager.RenderWithPhongShader(sceneContext, mVertexBuffer, mActorMesh.Material, mActorMesh.GeometryNode.LocalToWorldMatrix, ModelRenderingSettingsParams.ShadingMode(mModelRenderingSettings) == ShadingMode.Flat, mActorMesh.HasTexCoords);
		}

		/// <summary>
		/// Slot 0 always holds positions. Slot 1 gets normals and slot 2 gets texture coordinates
		/// only when the mesh has any, so a bare mesh yields a positions-only buffer. Only
		/// Vertex.Position is taken, so bone weights never reach the buffer.
		/// </summary>
		GLVertexBufferSlot[] CreateSlots()
		{
			var slots = new List<GLVertexBufferSlot>();
			var vertices = mActorMesh.Vertices.Select(v => v.Position).ToArray();
			slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices));
			if (mActorMesh.Normals.Any())
				slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, mActorMesh.Normals));
			if (mActorMesh.TextureCoords.Any())
				slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, 2, mActorMesh.TextureCoords));
			return slots.ToArray();
		}

		public void Dispose()
		{
			// The null check covers Dispose being called before Initialize ever created the
			// buffer.
			mVertexBuffer?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
