/*
 * Answers a GetRootFolders message by listing the directory path of each repository in the
 * imported root-repositories container. MEF exports it as a shared IMessageHandler, and the reply
 * is a GetRootFoldersResponse holding one FolderDTO for each repository.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Model;

namespace Connecter.Components.Integration.MessageHandlers
{
    /// <summary>
    /// With the Shared policy, one instance serves every importer, so concurrent HandleAsync calls
    /// use this same container reference.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMessageHandler))]
    internal class GetRootRepositoriesMessageHandler : IMessageHandler
    {
        readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        [ImportingConstructor]
        public GetRootRepositoriesMessageHandler(IRootRepositoriesContainer rootRepositoriesContainer)
        {
            mRootRepositoriesContainer = rootRepositoriesContainer;
        }
        public bool CanHandle(MessageMetadata messageMetadata)
        {
            return StringMatcher.ExactMatchNoCase(messageMetadata.Type, "GetRootFolders");
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            // No content body type is named here, and HandleAsync never reads message.Content.
            return null;
        }

        public Task<HandleMessageResult> HandleAsync(Message message)
        {
            return Task.Run(() => {                
                // The container is read at request time and copied into an array; an empty
                // container gives an empty RootFolders array, not null.
                var rootFolders = mRootRepositoriesContainer.Select(r => new FolderDTO(){FullPath = r.DirectoryPath.ToString()}).ToArray();
                var response = new GetRootFoldersResponse(){
                    RootFolders = rootFolders
                };
                return HandleMessageResult.WithResponse(response);
            });
        }
    }

    public class GetRootFoldersResponse : IMessageResponse
    {        
        public FolderDTO[] RootFolders { get; set; }
    }
    public class FolderDTO
    {       
        public string FullPath { get; set; }
    }
}
