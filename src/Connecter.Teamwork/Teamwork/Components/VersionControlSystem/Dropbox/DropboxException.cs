/*
 * Defines an exception type for Dropbox errors that derives from AuthenticationException and
 * offers the usual constructors: with no arguments, with a message, or with a message and an inner
 * exception.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Dropbox
{
  using System;
  using System.Runtime.Serialization;

  [Serializable]
  public class DropboxException : AuthenticationException
  {
    public DropboxException()
    {
    }

    public DropboxException(string message)
      : base(message)
    {
    }

    public DropboxException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Serialization constructor, which rebuilds the exception from the info and context by passing
    /// both to the base class.
    /// </summary>
    protected DropboxException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
