/*
 * Domain event that records whether web catalogs were found active when their availability was
 * checked.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public class WebCatalogsAvailabilityChecked : IDomainEvent
    {
        public bool IsActive { get; private set; }

        public WebCatalogsAvailabilityChecked(bool isActive)
        {
            IsActive = isActive;
        }
    }
}
