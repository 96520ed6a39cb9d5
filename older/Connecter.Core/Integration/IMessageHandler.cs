using System;

namespace Connecter.Integration
{
    /// <summary>
    /// Interface to define IMessageHandler
    /// Creating a class (loosely coupled) implementing the IMessageHandler interface gives you the flexibility of extending the features in the User Interface (UI Layer)
    /// </summary>
	public interface IMessageHandler
	{
	    /// <summary>
	    /// Body types are chosen per bodyVersion, so a handler can accept several message versions.
	    /// </summary>
	    Type ExpectedContentBodyType(int bodyVersion);

	    Type ExpectedResponseToBodyType(int bodyVersion);

	    /// <summary>
	    /// Handle should be called only when CanHandle returns true.
	    /// </summary>
	    bool CanHandle(Message message);

	    void Handle(Message message);
	}
}
