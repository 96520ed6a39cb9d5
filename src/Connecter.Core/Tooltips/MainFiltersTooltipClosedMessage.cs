/*
 * Message reporting, by filter ID, that a main filters tooltip has closed.
 */
namespace Connecter.Tooltips
{
    public class MainFiltersTooltipClosedMessage
    {
        public string FilterID { get; private set; }

        public MainFiltersTooltipClosedMessage(string filterID)
        {
            FilterID = filterID;
        }
    }
}
