/*
 * Holds decoded glTF animation data. An animation owns samplers and channels, and each channel
 * points at one sampler and targets a node by index and a property path. Each sampler pairs
 * keyframe inputs with a flat output array that can be regrouped into vectors or quaternions.
 */
using System.Collections.Generic;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
	internal class GltfAnimation
	{
		public List<GltfAnimationSampler> Samplers { get; set; }

		public List<GltfAnimationChannel> Channels { get; set; }

		public GltfAnimation()
		{
			Samplers = new List<GltfAnimationSampler>();
			Channels = new List<GltfAnimationChannel>();
		}
	}

	internal class GltfAnimationChannel
	{
		public GltfAnimationSampler Sampler { get; set; }

		public int NodeIndex { get; set; }

		public GltfAnimationChannelTargetMetadata.PathEnum Path { get; set; }
	}

	internal class GltfAnimationSampler
	{
		public float[] Input { get; set; }

		public float[] Output { get; set; }

		/// <summary>
		/// Regroups the flat Output into pairs, so Output [1,2,3,4] yields (1,2) and (3,4). A new
		/// list is built on every read, and an odd length makes Output[i + 1] throw.
		/// </summary>
		public IReadOnlyList<Vector2> OutputAsVector2
		{
			get
			{
				var vector2 = new List<Vector2>();

				for (var i = 0; i < Output.Length; i += 2)
				{
					vector2.Add(new Vector2(Output[i], Output[i + 1]));
				}

				return vector2;
			}
		}

		/// <summary>
		/// Reads four floats per quaternion in x, y, z, w order, the order glTF uses for rotations,
		/// so the length must be a multiple of 4.
		/// </summary>
		public IReadOnlyList<Quaternion> OutputAsQuaternion
		{
			get
			{
				var quat = new List<Quaternion>();

				for (var i = 0; i < Output.Length; i += 4)
				{
					quat.Add(new Quaternion(Output[i], Output[i + 1], Output[i + 2], Output[i + 3]));
				}

				return quat;
			}
		}
	}
}
