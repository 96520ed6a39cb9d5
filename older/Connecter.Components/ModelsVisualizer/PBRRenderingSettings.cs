/*
 * Turns a rendering quality level into fixed PBR scene parameters: sphere radius, sphere segment
 * count, diffuse light intensity and Substance output image size. Instances come only from
 * ForQuality, because the constructor is private.
 */
using Sybelio.FileFormats.Substance;

namespace Connecter.Model.ModelsVisualizer
{
	internal class PBRRenderingSettings
	{
		public float SphereRadius { get; private set; }

		public int SphereSegmentsCount { get; private set; }

		public float DiffuseLightColor { get; private set; }

		public SBSImageSize SBSOutputSize { get; private set; }

		private PBRRenderingSettings()
		{

		}

		public static PBRRenderingSettings ForQuality(PbrRenderingQuality renderingQuality)
		{
			var settings = new PBRRenderingSettings();
			// Defaults
			settings.SphereRadius = 4096f;
			settings.SphereSegmentsCount = 128;
			settings.DiffuseLightColor = 250f;

			// Low also shrinks the radius to 1024; the other levels keep 4096 and differ only in
			// output size. For example, Mid gives radius 4096, 128 segments and 1024x1024. Any
			// other value leaves SBSOutputSize at its default.
			switch (renderingQuality)
			{
				case PbrRenderingQuality.Low:
					settings.SphereRadius = 1024f;
					settings.SBSOutputSize = SBSImageSize.Size512x512;
					break;
				case PbrRenderingQuality.Mid:
					settings.SBSOutputSize = SBSImageSize.Size1024x1024;
					break;
				case PbrRenderingQuality.High:
					settings.SBSOutputSize = SBSImageSize.Size2048x2048;
					break;
				case PbrRenderingQuality.VeryHigh:
					settings.SBSOutputSize = SBSImageSize.Size4096x4096;
					break;
			}
			return settings;
		}
	}
}
