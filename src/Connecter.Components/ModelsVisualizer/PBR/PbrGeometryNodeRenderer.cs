/*
 * Renders a geometry node by creating one mesh renderer per mesh at construction and drawing them
 * in the order of the node's mesh list. The scene context, time value and render options passed to
 * Render are not used. Disposing releases every mesh renderer.
 */
using System;
using System.Collections.Generic;
using Connecter.Components.ModelsVisualizer.Assimp;
using Sybelio.OpenGL;

namespace Connecter.Components.ModelsVisualizer.PBR
{
	internal class PbrGeometryNodeRenderer : ISceneNodeRenderer
	{
		public string ID { get; private set; }

		private readonly List<PbrGeometryNodeMeshRenderer> mMeshRenderers = new List<PbrGeometryNodeMeshRenderer>();

		public PbrGeometryNodeRenderer(string id, GeometryNode geometryNode, ICommonShaderProgram commonShaderProgram)
		{
			ID = id;
			foreach (var mesh in geometryNode.Meshes)
			{
				mMeshRenderers.Add(new PbrGeometryNodeMeshRenderer(mesh, commonShaderProgram));
			}
		}

		public void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions)
		{
			foreach (var meshRenderer in mMeshRenderers)
			{
				meshRenderer.Render();
			}
		}

		public void Dispose()
		{
			foreach (var meshRenderer in mMeshRenderers)
			{
				meshRenderer.Dispose();
			}
			GC.SuppressFinalize(this);
		}
	}
}
