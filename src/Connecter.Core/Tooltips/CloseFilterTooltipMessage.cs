/*
 * Message carrying the ID of the filter whose tooltip should close.
 */
namespace Connecter.Tooltips
{
    public class CloseFilterTooltipMessage
    {
        public string FilterID { get; private set; }

        public CloseFilterTooltipMessage(string filterID)
        {
            FilterID = filterID;
        }
    }
}
