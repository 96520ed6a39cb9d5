/*
 * Contracts for showing a lightbox for a single file, for an item's previews starting at an index,
 * or for a navigable sequence of objects. The synchronous overloads take an optional close
 * callback, and the async ones return a task. The sequence moves between neighbouring objects and
 * reports success as a bool.
 */
using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using System.Windows;

namespace Connecter
{
    public interface ILightboxPresenterService : IDispatcherObject
    {
        void Show(FilePath filePath, Action onClosed = null);
        void Show(ILightboxSequence sequence, Action onClosed = null);
        void Show(IContainsPreviews obj, int previewIndex, Action onClosed = null);

        Task ShowAsync(ILightboxSequence sequence);
        Task ShowAsync(IContainsPreviews obj, int previewIndex);
    }

    public interface ILightboxSequence
    {
        IContainsPreviews CurrentObject { get; }

        Task<bool> MoveToPreviousObjectAsync();
        Task<bool> MoveToNextObjectAsync();

        Task<bool> MoveToPreviousObjectOfTheSameTypeAsync();
        Task<bool> MoveToNextObjectOfTheSameTypeAsync();
    }
}
