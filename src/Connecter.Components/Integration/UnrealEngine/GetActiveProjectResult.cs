/*
 * Carries the result of an active-project request: the session it was made for and, on success,
 * the response. The private constructor limits creation to the two factories.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  using Connecter.Integration;

  internal class GetActiveProjectResult
  {
    public bool HasFailed => !IsSuccessful;
    /// <summary>
    /// Success is judged only by a non-null response, so Successful given a null response still
    /// reports failure.
    /// </summary>
    public bool IsSuccessful => Response != null;

    public ActiveSessionData Session { get; private set; }
    public GetActiveProjectResponse Response { get; private set; }

    private GetActiveProjectResult(ActiveSessionData session, GetActiveProjectResponse response)
    {
      Session = session;
      Response = response;
    }

    public static GetActiveProjectResult Failed(ActiveSessionData session)
    {
      return new GetActiveProjectResult(session, null);
    }

    public static GetActiveProjectResult Successful(ActiveSessionData session, GetActiveProjectResponse response)
    {
      return new GetActiveProjectResult(session, response);
    }
  }
}
