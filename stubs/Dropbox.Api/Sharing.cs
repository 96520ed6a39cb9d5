// Stand-in for Dropbox.Api.Sharing: creating a shared link with settings and listing the links of
// a path, as the caller in 017 (DropboxFileService.ShareFileAsync) uses them, mapped to the API's
// JSON.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Sharing
{
    public sealed class SharingUserRoutes
    {
        private readonly DropboxTransport mTransport;

        internal SharingUserRoutes(DropboxTransport transport)
        {
            mTransport = transport;
        }

        public async Task<SharedLinkMetadata> CreateSharedLinkWithSettingsAsync(CreateSharedLinkWithSettingsArg createSharedLinkWithSettingsArg)
        {
            var arg = new JObject { ["path"] = createSharedLinkWithSettingsArg.Path };
            if (createSharedLinkWithSettingsArg.Settings != null)
                arg["settings"] = createSharedLinkWithSettingsArg.Settings.ToJson();

            var result = await mTransport.RpcAsync<CreateSharedLinkWithSettingsError>("sharing/create_shared_link_with_settings", arg).ConfigureAwait(false);
            return new SharedLinkMetadata(result);
        }

        /// <summary>
        /// The links to the path (and to the folders that hold it).
        /// </summary>
        public async Task<ListSharedLinksResult> ListSharedLinksAsync(ListSharedLinksArg listSharedLinksArg)
        {
            var result = await mTransport.RpcAsync<ListSharedLinksError>("sharing/list_shared_links", new JObject { ["path"] = listSharedLinksArg.Path }).ConfigureAwait(false);
            return new ListSharedLinksResult(result["links"].Select(l => new SharedLinkMetadata(l)).ToList());
        }
    }

    public sealed class CreateSharedLinkWithSettingsArg
    {
        public CreateSharedLinkWithSettingsArg(string path, SharedLinkSettings settings = null)
        {
            Path = path;
            Settings = settings;
        }

        internal string Path { get; }
        internal SharedLinkSettings Settings { get; }
    }

    public sealed class SharedLinkSettings
    {
        public SharedLinkSettings(RequestedVisibility requestedVisibility = null)
        {
            RequestedVisibility = requestedVisibility;
        }

        internal RequestedVisibility RequestedVisibility { get; }

        internal JObject ToJson()
        {
            var json = new JObject();
            if (RequestedVisibility != null)
                json["requested_visibility"] = new JObject { [".tag"] = RequestedVisibility.Tag };
            return json;
        }
    }

    /// <summary>
    /// Who a new link should be open to.
    /// </summary>
    public class RequestedVisibility
    {
        private RequestedVisibility(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        /// <summary>
        /// Anyone with the link.
        /// </summary>
        public sealed class Public
        {
            public static readonly RequestedVisibility Instance = new RequestedVisibility("public");
        }
    }

    /// <summary>
    /// Who a link is open to in effect; each kind is one instance, so kinds compare by reference.
    /// </summary>
    public class ResolvedVisibility
    {
        private ResolvedVisibility(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        /// <summary>
        /// Anyone with the link.
        /// </summary>
        public sealed class Public
        {
            public static readonly ResolvedVisibility Instance = new ResolvedVisibility("public");
        }

        internal static ResolvedVisibility Of(string tag)
        {
            return tag == Public.Instance.Tag ? Public.Instance : new ResolvedVisibility(tag);
        }
    }

    public sealed class LinkPermissions
    {
        internal LinkPermissions(JToken json)
        {
            var visibility = json?["resolved_visibility"];
            if (visibility != null)
                ResolvedVisibility = ResolvedVisibility.Of((string)visibility[".tag"]);
        }

        public ResolvedVisibility ResolvedVisibility { get; }
    }

    public sealed class SharedLinkMetadata
    {
        internal SharedLinkMetadata(JToken json)
        {
            Url = (string)json["url"];
            LinkPermissions = new LinkPermissions(json["link_permissions"]);
        }

        public string Url { get; }
        public LinkPermissions LinkPermissions { get; }
    }

    public sealed class ListSharedLinksArg
    {
        public ListSharedLinksArg(string path = null)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public sealed class ListSharedLinksResult
    {
        internal ListSharedLinksResult(IList<SharedLinkMetadata> links)
        {
            Links = links;
        }

        public IList<SharedLinkMetadata> Links { get; }
    }

    public sealed class CreateSharedLinkWithSettingsError : Union
    {
    }

    public sealed class ListSharedLinksError : Union
    {
    }
}
