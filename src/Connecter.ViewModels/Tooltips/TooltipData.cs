namespace Connecter.ViewModels
{
    /// <summary>
    /// What an item's tooltip shows: a message and an optional url (null when there is no link).
    /// Empty is shown while no tooltip is open.
    /// </summary>
    public class TooltipData
    {
        public static readonly TooltipData Empty = new TooltipData(string.Empty, null);

        public string Message { get; private set; }
        public string Url { get; private set; }

        public TooltipData(string message, string url)
        {
            Message = message;
            Url = url;
        }
    }
}
