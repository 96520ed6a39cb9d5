/*
 * Exposes a settable selection flag.
 */
namespace Connecter
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
