/*
 * Contract for a feedback tool behavior: it exposes a FeedbackTarget, asynchronously reports
 * whether the markup type may change, reacts to a new feedback context, and loads an image with
 * cancellation support.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Components.Feedback;
using sybelio.Presentation.WPF;

namespace Connecter.Views
{
  public interface IFeedbackMainToolBehavior
  {
    FeedbackTarget Target
    {
      get;
    }

    Task<bool> CanChangeMarkupTypeAsync();

    void HandleCurrentContextChanged(IFeedbackContext feedbackContext);

    Task LoadImageAsync(IFeedbackContext currentContext, CancellationToken cancellation);
  }
}
