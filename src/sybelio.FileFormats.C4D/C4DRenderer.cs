/*
 * Assigns each renderer kind a fixed integer code; None is zero and Unknown is a separate value.
 */
namespace Sybelio.FileFormats.C4D
{
	public enum C4DRenderer
	{
		None = 0,
		Unknown = 1,
		Standard = 2,
		Software = 3,
		Hardware = 4,
		Physical = 5,
		Cineman = 6,
		FireRender = 7,
		VRay = 8,
		Corona = 9,
		Octane = 10,
		Arnold = 11,
		Redshift = 12
	}
}
