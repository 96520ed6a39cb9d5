/*
 * Dispatcher that queues input events, either singly with an awaitable consumption or as a range,
 * consumes them and can be stopped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Services;

namespace Connecter.ViewModels.MaterialBuilder
{
  internal interface IMaterilPreviewsInputEventHelper : IDispatcher
  {
    Task AddAndWaitForConsumptionAsync(object evnt);
    void AddRange(IEnumerable<object> evnts);
    void ConsumeEvents();
    void Stop();
  }
}
