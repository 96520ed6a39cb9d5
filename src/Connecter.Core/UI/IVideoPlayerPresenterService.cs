/*
 * Contract for checking whether an item's video can be played, and for playing it.
 */
using System.Windows;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public interface IVideoPlayerPresenterService
    {
        bool CanPlayVideo(IBaseItem item);

        void PlayVideo(IBaseItem item);
    }
}
