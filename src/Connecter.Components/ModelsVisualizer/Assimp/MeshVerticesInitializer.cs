/*
 * Turns an Assimp mesh into a list of vertices with bone weights, then adjusts any vertex whose
 * weights do not sum to exactly 1. InitializeVertices walks every vertex and collects its weights
 * from the mesh bones through the skeleton's BoneNodes. It then applies the min/max correction,
 * which changes a single weight. The first-bone and proportional corrections are not called from
 * InitializeVertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assimp;
using Connecter.Components.ModelsVisualizer.Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
	static class MeshVerticesInitializer
	{
		public static IReadOnlyList<Vertex> InitializeVertices(Mesh mesh, SkeletalNode rootSkeletalNode)
		{
			var vertices = new List<Vertex>();

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				Vector3D v = mesh.Vertices[i];
				var vertex = new Vertex(i, v.ToOpenTKVector(), GetVertexBoneWeights(mesh, i, rootSkeletalNode));

				if (!IsBonesWeightsSumCorrect(vertex))
					MakeBonesWeightsCorrectionBoneWithMinMaxWeight(vertex);

				vertices.Add(vertex);
			}
			return vertices;
		}

		static IReadOnlyList<BoneWeight> GetVertexBoneWeights(Mesh mesh, int vertexIndex, SkeletalNode rootSkeletalNode)
		{
			// A null root means the skeleton was not loaded, so every vertex gets an empty weight
			// list.
			if (rootSkeletalNode is null)
				return new BoneWeight[0];

			var weights = new List<BoneWeight>();
			// Every weight entry of every bone is scanned for each vertex, so cost grows as
			// vertices times all weight entries. The break keeps at most one weight per bone.
			foreach (var bone in mesh.Bones)
			{
				foreach (var vertexWeight in bone.VertexWeights)
				{
					if (vertexWeight.VertexID == vertexIndex)
					{
						var boneNode = rootSkeletalNode.FindByName(bone.Name).BoneNode;
						var weight = new BoneWeight(boneNode, vertexWeight.Weight);
						weight.OffsetMatrix = bone.OffsetMatrix.ToOpenTKMatrix();
						weights.Add(weight);
						break;
					}
				}
			}

			return weights;
		}

		/// <summary>
		/// Puts the whole gap on one weight: the largest when the sum is over 1, the smallest when
		/// it is under. For example, weights 0.5 and 0.3 sum to 0.8, so 0.3 becomes 0.5; weights
		/// 0.7 and 0.5 sum to 1.2, so 0.7 becomes 0.5.
		/// </summary>
		static void MakeBonesWeightsCorrectionBoneWithMinMaxWeight(Vertex vertex)
		{
			if (!vertex.HasBones)
				return;

			var weightsSum = vertex.Bones.Sum(b => b.Weight);
			var difToMakeSumUp = 1f - weightsSum;
			var boneToModify = vertex.Bones[0];

			if (weightsSum > 1f)
				boneToModify = vertex.Bones.Aggregate((b1, b2) => b1.Weight > b2.Weight ? b1 : b2);
			else if (weightsSum < 1f)
				boneToModify = vertex.Bones.Aggregate((b1, b2) => b1.Weight < b2.Weight ? b1 : b2);

			boneToModify.Weight += difToMakeSumUp;
		}

		static void MakeBonesWeightsCorrectionFirstBone(Vertex vertex)
		{
			if (!vertex.HasBones)
				return;

			var weightsSum = vertex.Bones.Sum(b => b.Weight);
			if (weightsSum != 1f)
			{
				var difToMakeSumUp = 1f - weightsSum;
				vertex.Bones[0].Weight += difToMakeSumUp;
			}
		}

		static void MakeBonesWeightsCorrectionProportional(Vertex vertex)
		{
			if (!vertex.HasBones)
				return;

			var weightsSum = vertex.Bones.Sum(b => b.Weight);

			var difToMakeSumUp = 1f - weightsSum;

			var weightToSubtract = difToMakeSumUp;

			for (int i = 0; i < vertex.Bones.Count(); i++)
			{
				var bone = vertex.Bones[i];
				if (i == vertex.Bones.Count() - 1)
				{
					//correction for last bone
					bone.Weight += weightToSubtract;
					break;
				}

				var wageToChange = (weightsSum * vertex.Bones[i].Weight / 100f);

				var actualWeightToSubtract = wageToChange * difToMakeSumUp / 100f;
				bone.Weight += actualWeightToSubtract;
				weightToSubtract += actualWeightToSubtract;
			}
		}

		static bool IsBonesWeightsSumCorrect(Vertex vertex)
		{
			if (!vertex.HasBones)
				return true;

			var weightsSum = vertex.Bones.Sum(b => b.Weight);
			// The test needs an exact float match, so a sum such as 0.9999999 counts as incorrect
			// and goes through the correction.
			return weightsSum == 1f;
		}
	}
}
