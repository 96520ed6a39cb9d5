using System;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Components.Integration.MessageHandlers;
using Connecter.Integration;
using Xunit;

namespace Connecter.Tests.Components
{
    // An "UpdateAsset" message from a host program's plug-in, handled as the integration host
    // dispatches it. Only its error reply runs here: the folder check and the update go through
    // IRepositoriesManager, whose members carry a WPF colour that mono cannot load.
    public class IntegrationUpdateAssetTests
    {
        [Fact]
        public async Task A_message_whose_content_is_no_update_is_answered_with_the_unexpected_error_code()
        {
            var handler = new UpdateAssetMessageHandler(null, null, null, null, null, null, null, null, null);
            var metadata = new MessageMetadata(Guid.NewGuid().ToString(), "updateasset", "3ds Max", 1, null);
            Assert.True(handler.CanHandle(metadata));

            var result = await handler.HandleAsync(new Message(metadata, "not an update"));

            var error = Assert.IsType<ErrorResponse>(result.Response);
            Assert.Equal(CommonErrorCodes.UnexcpectedError, error.ErrorCode);
        }
    }
}
