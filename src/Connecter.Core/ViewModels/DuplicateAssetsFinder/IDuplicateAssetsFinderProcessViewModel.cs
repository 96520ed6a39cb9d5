/*
 * The running duplicate search: start it as a task, cancel or stop it, and raise a close request.
 */
using System.Threading.Tasks;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    public interface IDuplicateAssetsFinderProcessViewModel
    {
        bool IsCanceled { get; }
        IViewModelRequest CloseProcessRequest { get; }

        Task StartProcess();
        void CancelOperation();
        void StopProcess();
    }
}
