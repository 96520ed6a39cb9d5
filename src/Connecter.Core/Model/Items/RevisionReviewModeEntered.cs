/*
 * A domain event with no fields or logic, so its type alone carries its meaning.
 */
namespace Connecter.Model.Items
{
    public class RevisionReviewModeEntered : IDomainEvent
    {
        public RevisionReviewModeEntered()
        {
        }
    }
}
