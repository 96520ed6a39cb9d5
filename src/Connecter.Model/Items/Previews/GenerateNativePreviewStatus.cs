/*
 * Result codes for native preview generation: success, or one of two reasons it failed.
 */
namespace Connecter.Model.Items.Previews
{
	internal enum GenerateNativePreviewStatus
	{       
		Successful,
		NativePreviewNotAvaialabe,
		ContentNotAvailableOnDisk,
	}
}
