/*
 * Message requesting a main filter tooltip; it carries a URL, the text in Messsage, and the ID of
 * its filter.
 */
namespace Connecter.Tooltips
{
    public class ShowMainFilterTooltipMessage
    {
        public string Url { get; private set; }
        public string Messsage { get; private set; }
        public string FilterID { get; private set; }

        public ShowMainFilterTooltipMessage(string url, string message, string filterID)
        {
            Url = url;
            FilterID = filterID;
            Messsage = message;
        }
    }
}
