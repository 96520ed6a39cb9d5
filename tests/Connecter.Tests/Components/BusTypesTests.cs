using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Components.Integration;
using Connecter.Components.Integration.MaxIntegration;
using Connecter.Components.Integration.MessageHandlers;
using Connecter.Integration;
using Connecter.Model;
using Connecter.Services;
using Xunit;

namespace Connecter.Tests.Components
{
    // Types matched at run time, not by the compiler: the reply a request waits for must be the
    // type the response handler deserializes that reply into.
    public class BusTypesTests
    {
        [Fact]
        public async Task A_mat_file_request_waits_for_the_generic_reply_type_the_response_handler_builds()
        {
            string matFile = Path.GetTempFileName();
            try
            {
                var sender = new RecordingMaxSender();
                var manager = new MatFilesManager(new sybelio.IO.FileSystem(), null, null, null, sender, null);

                await manager.DeleteMaterialAsync(Connecter.IO.FilePath.Create(matFile), new MaxMaterialDetails[0], Connecter.ServiceMode.Normal);

                var replyType = new CommonResponseReceivedMessageHandler().ExpectedContentBodyType(
                    new MessageMetadata(Guid.NewGuid().ToString(), "GenericResponse", "GenericResponse", 1, null));
                Assert.Equal(replyType, sender.AwaitedResponseType);
            }
            finally
            {
                File.Delete(matFile);
            }
        }

        [Fact]
        public void The_studios_service_the_view_models_import_is_the_one_the_components_export()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(PreviewStudiosApplicationService)));
            var batch = new CompositionBatch();
            batch.AddExportedValue<IMessageDialog>(null);
            batch.AddExportedValue<ISettingsDialog>(null);
            batch.AddExportedValue<IPopupNotificationsQueue>(null);
            batch.AddExportedValue<IItemPreviewWithStudioGenerationManager>(null);
            container.Compose(batch);

            Assert.IsType<PreviewStudiosApplicationService>(container.GetExportedValue<IPreviewStudiosApplicationService>());
        }

        private class RecordingMaxSender : IMaxIntegrationMessageSender
        {
            public Type AwaitedResponseType;

            public string Description => "test";
            public MessageSenderStatus Status => default(MessageSenderStatus);
            public event EventHandler StatusChanged { add { } remove { } }

            public void StartNewInstance(IDedicatedInstanceStarterAdditionalData data) { }

            public Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(IntegrationMessage message, Connecter.Components.Integration.ServiceMode serviceMode, CancellationToken cancellation)
            {
                AwaitedResponseType = typeof(TResponse);
                return Task.FromResult(SendIntegrationMessageResult<TResponse>.ServiceUnavailable("not running"));
            }

            public Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(IntegrationMessage message, Connecter.Components.Integration.ServiceMode serviceMode, ResponseWaitingOptions responseWaitingOptions, int retriesCount, CancellationToken cancellation)
            {
                return SendMessageAsync<TResponse>(message, serviceMode, cancellation);
            }
        }
    }
}
