/*
 * An item that can be marked or unmarked, as selection holders use.
 */
namespace Connecter.ViewModels
{
    public interface IMarkable
    {
        bool IsMarked { get; set; }
    }
}
