using System;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.Web;
using Connecter.Model.WebProducts.DC;
using Moq;
using sybelio.api.Rest;
using sybelio.api.Rest.DC;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.OAuth;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// The store account manager answering the store session's request for credentials through
    /// its WebAuthorizationRequired event.
    /// </summary>
    public class StoreAccountTests
    {
        [Fact]
        public void TheSessionGetsTheCredentialsAHandlerGives_AndIsRefusedWithoutAHandler()
        {
            var session = new Mock<ISession>();
            var api = new Mock<IDcRestAPI>();
            api.Setup(a => a.Session).Returns(session.Object);
            var dispatcher = new Mock<IDispatcherService>();
            dispatcher.Setup(d => d.Invoke(It.IsAny<Action>())).Callback((Action a) => a());
            var manager = new DCWebAccountManager(api.Object, new Mock<IWebProductsWorkspaceServiceProvider>().Object, new Mock<IDCWebMarketManager>().Object, dispatcher.Object);

            var unanswered = new WebAuthorizationRequestedEventArgs();
            session.Raise(s => s.WebAuthorizationRequestedEvent += null, session.Object, unanswered);
            Assert.True(unanswered.CancelAuthorization);

            var credentials = new UserCredentials("ann", "secret");
            manager.WebAuthorizationRequired += (s, e) => e.UserCredentials = credentials;
            var answered = new WebAuthorizationRequestedEventArgs();
            session.Raise(s => s.WebAuthorizationRequestedEvent += null, session.Object, answered);

            Assert.False(answered.CancelAuthorization);
            Assert.Same(credentials, answered.Params[OAuthLoginParams.USER_CREDENTIALS]);
        }
    }
}
