/*
 * Immutable snapshot of one filter's settings: its ID, whether it is active or inverted, and
 * optional Data, which stays null when omitted.
 */
namespace Connecter.Model
{
    public class ItemsFilterState
    {
        public string       FilterID { get; private set; }
        public bool         IsActive { get; private set; }
        public bool         IsInverted { get; private set; }
        public string       Data { get; private set; }

        public ItemsFilterState(string filterID, bool isActive, bool isInverted, string data = null)
        {
            FilterID = filterID;
            IsActive = isActive;
            IsInverted = isInverted;
            Data = data;
        }
    }
}
