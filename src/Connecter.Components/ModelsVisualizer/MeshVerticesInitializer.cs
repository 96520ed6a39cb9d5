/*
 * Turns an Assimp mesh's vertices into Vertex models with per-vertex bone weights, and repairs
 * weights whose sum is not exactly 1. Bones are resolved by name through the skeletal tree, so
 * BoneNodes must already be assigned to that tree before this runs. With a null skeletal root,
 * every vertex gets no weights. Only the min/max correction is applied during initialization.
 */
using System.Collections.Generic;
using System.Linq;
using Assimp;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class MeshVerticesInitializer
    {
        public static IReadOnlyList<Vertex> InitializeVertices(Mesh mesh, SkeletalNode rootSkeletalNode)
        {
            var vertices = new List<Vertex>();

            for (var i = 0; i < mesh.Vertices.Count; i++)
            {
                var vertex = mesh.Vertices[i];
                // Weights for index i are found by scanning every bone's weight list, so the cost
                // grows with the vertex count times the total number of bone weights.
                var vertexModel = new Vertex(i, vertex.ToOpenTKVector(), GetVertexBoneWeights(mesh, i, rootSkeletalNode));

                // Uses exact float comparison, so a sum such as 0.99999994 left by rounding also
                // triggers a correction.
                if (!IsBonesWeightsSumCorrect(vertexModel))
                {
                    MakeBonesWeightsCorrectionBoneWithMinMaxWeight(vertexModel);
                }

                vertices.Add(vertexModel);
            }

            return vertices;
        }

        private static IReadOnlyList<BoneWeight> GetVertexBoneWeights(Mesh mesh, int vertexIndex, SkeletalNode rootSkeletalNode)
        {
            if (rootSkeletalNode == null)
            {
                return new BoneWeight[0];
            }

            var boneWeights = new List<BoneWeight>();

            foreach (var bone in mesh.Bones)
            {
                foreach (var vertexWeight in bone.VertexWeights)
                {
                    // Each bone contributes at most one weight per vertex, because the break stops
                    // at the first matching entry.
                    if (vertexWeight.VertexID == vertexIndex)
                    {
                        var skeletalNode = rootSkeletalNode.FindByName(bone.Name);

                        var boneNode = skeletalNode.BoneNode;
                        var boneWeight = new BoneWeight(boneNode, vertexWeight.Weight);
                        
                        // Each weight carries its own bone's offset matrix, converted to OpenTK.
                        boneWeight.OffsetMatrix = bone.OffsetMatrix.ToOpenTKMatrix();
                        boneWeights.Add(boneWeight);

                        break;
                    }
                }
            }

            return boneWeights;
        }

        /// <summary>
        /// Puts the whole deficit or excess on a single bone. An excess goes to the heaviest bone:
        /// weights 0.7 and 0.5 sum to 1.2, so 0.7 becomes 0.5. A deficit goes to the lightest bone:
        /// 0.5 and 0.3 sum to 0.8, so 0.3 becomes 0.5. On equal weights the later bone is chosen,
        /// because the comparison keeps b2.
        /// </summary>
        private static void MakeBonesWeightsCorrectionBoneWithMinMaxWeight(Vertex vertex)
        {
            if (!vertex.HasBones)
            {
                return;
            }

            var currentWeightsSum = vertex.Bones.Sum(b => b.Weight);
            var weightSumDifference = 1f - currentWeightsSum;
            // The choice for a sum of exactly 1, where the difference added is zero.
            var boneListElement = vertex.Bones[0];

            if (currentWeightsSum > 1)
            {
                boneListElement = vertex.Bones.Aggregate((b1, b2) => b1.Weight > b2.Weight ? b1 : b2);
            }
            else if (currentWeightsSum < 1)
            {
                boneListElement = vertex.Bones.Aggregate((b1, b2) => b1.Weight < b2.Weight ? b1 : b2);
            }

            boneListElement.Weight += weightSumDifference;
        }

        /// <summary>
        /// Adds the whole difference to the first bone; for example, weights 0.6 and 0.3 become 0.7
        /// and 0.3.
        /// </summary>
        private static void MakeBonesWeightsCorrectionFirstBone(Vertex vertex)
        {
            if (!vertex.HasBones)
            {
                return;
            }

            var currentWeightsSum = vertex.Bones.Sum(b => b.Weight);
            if (currentWeightsSum != 1f)
            {
                var weightSumDifference = 1f - currentWeightsSum;
                vertex.Bones[0].Weight += weightSumDifference;
            }
        }

        private static void MakeBonesWeightsCorrectionProportional(Vertex vertex)
        {
            if (!vertex.HasBones)
            {
                return;
            }

            var currentWeightsSum = vertex.Bones.Sum(b => b.Weight);
            var weightSumDifference = 1 - currentWeightsSum;
            var weightRemainder = weightSumDifference;

            for (var i = 0; i < vertex.Bones.Count(); i++)
            {
                var vertexBone = vertex.Bones[i];
                if (i == vertex.Bones.Count() - 1)
                {
                    vertexBone.Weight += weightRemainder;
                    break;
                }

                var currValue = currentWeightsSum * vertex.Bones[i].Weight / 100f;
                var currentCorrection = currValue * weightSumDifference / 100f;

                vertexBone.Weight += currentCorrection;
                weightRemainder += currentCorrection;
            }
        }

        /// <summary>
        /// Vertices without bones count as correct, so no correction ever runs on them.
        /// </summary>
        private static bool IsBonesWeightsSumCorrect(Vertex vertex)
        {
            if (!vertex.HasBones)
            {
                return true;
            }

            var currentWeightsSum = vertex.Bones.Sum(b => b.Weight);

            return currentWeightsSum == 1f;
        }
    }
}
