/*
 * Answers "GetTags" requests, matched case-insensitively, with the whole tag tree. HandleAsync
 * builds the response on a thread-pool task: CreateTagsHierarchy copies the root container into an
 * array, and CreateHierarchy recursively turns each tag's name, Guid and children into TagDTO
 * objects. The handler holds only the injected container, which is read once per request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.Integration.MessageHandlers
{
    /// <summary>
    /// One shared instance serves every request, and it keeps no per-request state beyond the
    /// container reference.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMessageHandler))]
    internal class GetTagsMessageHandler : IMessageHandler
    {
        readonly IRootTagsContainer mRootTagsContainer;
        [ImportingConstructor]
        public GetTagsMessageHandler(IRootTagsContainer rootTagsContainer)
        {
            mRootTagsContainer = rootTagsContainer;
        }
        public bool CanHandle(MessageMetadata messageMetadata)
        {
            return StringMatcher.ExactMatchNoCase(messageMetadata.Type, "GetTags");
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            // HandleAsync never reads message content, so no body type is requested.
            return null;
        }

        public Task<HandleMessageResult> HandleAsync(Message message)
        {
            // Task.Run moves the synchronous tree walk off the caller's thread.
            return Task.Run(() => {
                var response = new GetTagsResponse()
                {
                    Tags = CreateTagsHierarchy()
                };
                return HandleMessageResult.WithResponse(response);
            });
        }

        /// <summary>
        /// Each root tag becomes one top-level entry, in the container's enumeration order.
        /// </summary>
        TagDTO[] CreateTagsHierarchy()
        {
            var result = new List<TagDTO>();
            // ToArray takes a snapshot of the roots before the loop walks them.
            var rootTags = mRootTagsContainer.ToArray();
            foreach (var rootTag in rootTags)
            {
                result.Add(CreateHierarchy(rootTag));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Recursion goes as deep as the tags are nested, so the tag graph must be acyclic.
        /// </summary>
        TagDTO CreateHierarchy(ITag tag)
        {
            var result = new TagDTO()
            {
                Name = tag.Name,
                Guid = tag.Guid.ToString()
            };
            var children = new List<TagDTO>();
            foreach (var child in tag.Children)
            {
                children.Add(CreateHierarchy(child));
            }
            // A leaf tag gets an empty Children array, never null.
            result.Children = children.ToArray();
            return result;
        }
    }
    public class GetTagsResponse : IMessageResponse
    {
        /// <summary>
        /// Only root tags sit here, and deeper tags are reached through each entry's Children.
        /// </summary>
        public TagDTO[] Tags { get; set; }        
    }
    public class TagDTO
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public TagDTO[] Children { get; set; }
    }
}
