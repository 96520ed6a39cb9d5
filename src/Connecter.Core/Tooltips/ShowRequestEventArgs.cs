/*
 * Event data through which ShowRequest handlers can veto showing a tooltip.
 */
namespace Connecter.Tooltips
{
    public class ShowRequestEventArgs
    {
        public bool CanShow { get; set; }
    }
}
