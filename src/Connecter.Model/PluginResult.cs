/*
 * Records the outcome of a plugin operation: failure means an exception is stored, and
 * installation info can accompany either outcome.
 */
using System;

namespace Connecter.Model
{
  internal class PluginResult
  {
    public static PluginResult Failed(Exception ex, PluginInstallationInfo installation = null)
    {
        return new PluginResult { Exception = ex, Installation = installation };
    }

    public static PluginResult Successful(PluginInstallationInfo installation)
    {
        return new PluginResult { Installation = installation };
    }

    /// <summary>
    /// Private, so results come only from the two factories.
    /// </summary>
    private PluginResult()
    {
    }

    public bool IsSuccessful => this.Exception == null;
    public bool IsFailed => this.Exception != null;

    /// <summary>
    /// Also true for exception types derived from UnauthorizedAccessException.
    /// </summary>
    public bool HasFailedWithUnauthorizedAccess => this.Exception as UnauthorizedAccessException != null;

    public Exception Exception { get; private set; }
    public PluginInstallationInfo Installation { get; private set; }
  }
}
