/*
 * Records which texture coordinate set a texture samples and a matrix that transforms those
 * coordinates. Default, with set 0 and the identity matrix, is returned when a parameter set lacks
 * a "TextureSettings" entry.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
	using OpenTK;

	internal class GltfTextureSettings
	{
		public static readonly GltfTextureSettings Default = new GltfTextureSettings(0, Matrix4.Identity);

		public int TexCoordsChannel { get; private set; }

		public Matrix4 TexCoordsTransform { get; private set; }

		public GltfTextureSettings(int texCoordsChannel, Matrix4 texCoordsTransform)
		{
			TexCoordsChannel = texCoordsChannel;
			TexCoordsTransform = texCoordsTransform;
		}
	}
}
