/*
 * Synchronizer contract with separate synchronous Initialize and Run steps.
 */
namespace Connecter.Components.Integration
{
  internal interface IDocumentSynchronizer
  {
    void Initialize();

    void Run();
  }
}
