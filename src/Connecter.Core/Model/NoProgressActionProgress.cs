/*
 * Progress sink whose callbacks do nothing, shared through one static instance per item type for
 * callers that need no reporting.
 */
namespace Connecter.Model
{
    public class NoProgressActionProgress<T> : IActionProgress<T>
    {
        public static readonly NoProgressActionProgress<T> Instance = new NoProgressActionProgress<T>();

        public void OnActionStarted()
        {
        }

        public void OnActionStartedOn(T item)
        {
            
        }

        public void OnActionFinishedOn(T item)
        {
        }

        public void OnActionFinished()
        {
        }
    }
}
