/*
 * Opens feedback, either in its general form or for a crash report.
 */
namespace Connecter
{
    public interface IFeedbacker
    {
        void Open();
        void OpenForCrashReport();
    }
}
