/*
 * Records which vertex buffer slot holds each attribute, with -1 marking an absent one. Only the
 * colour and second texture-coordinate slots have availability checks: Colors = -1 gives
 * SupportsColors false, while 0 or more gives true.
 */
namespace Connecter.Components.ModelsVisualizer
{
	internal class VertexBufferSlotsConfiguration
	{
		public int Position { get; private set; }

		public int Normal { get; private set; }

		public int Colors { get; private set; }

		public int TexCoords0 { get; private set; }

		public int TexCoords1 { get; private set; }

		public bool SupportsColors
		{
			get { return Colors > -1; }
		}

		public bool SupportsTexCoords1
		{
			get { return TexCoords1 > -1; }
		}

		public VertexBufferSlotsConfiguration(int position, int normal, int vertexColor, int texCoordsChannel0, int texCoordsChannel1)
		{
			Position = position;
			Normal = normal;
			Colors = vertexColor;
			TexCoords0 = texCoordsChannel0;
			TexCoords1 = texCoordsChannel1;
		}
	}
}
