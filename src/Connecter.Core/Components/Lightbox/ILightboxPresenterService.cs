/*
 * Lightbox presenter: reports whether it is open and offers Show overloads for a file, bitmap
 * data, file or archive sequences, a general sequence, or an object's previews.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Lightbox
{
	public interface ILightboxPresenterService : IPreviewToolPresenterService
	{
		bool IsLightboxOpened { get; }
		
		/// <summary>
		/// Every overload takes an optional onClosed callback that is null when omitted.
		/// </summary>
		void Show(FilePath filePath, System.Action onClosed = null);
		void Show(BitmapFromFileData bitmapData, System.Action onClosed = null);
		void Show(LightboxFilesSequence sequence, System.Action onClosed = null);
		void Show(LightboxArchiveEntriesSequence sequence, System.Action onClosed = null);
		void Show(ILightboxSequence sequence, System.Action onClosed = null);
		void Show(ILightboxSequence sequence, int previewIndex, System.Action onClosed = null);
		void Show(IContainsPreviews obj, int previewIndex, System.Action onClosed = null);
	}
}
