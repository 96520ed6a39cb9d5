/*
 * Decides whether to show a tooltip that points users to the version and renderer filters, and
 * reports its visibility to other components by messages. ProcessAsync scans the container's items
 * on a pool thread and picks the renderer filter once two distinct renderers are seen, or the
 * version filter once two distinct version strings are seen. Show stores that filter ID and starts
 * a delayed show, and each later visibility change sends a close or show message tagged with the
 * ID. After Start, a closed message carrying the same ID stops the tooltip; Reset hides it and
 * forgets the ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Messaging;
using Connecter.Tooltips;

namespace Connecter.Model.ItemsFilters;

internal class FilterItemsByMaxVersionAndRendererTooltip : TooltipBase, IByTypeFilterTooltip
{
    #region fields

    private readonly IMessageMediator mMessageMediator;

    /// <summary>
    /// Filter ID given to Show. It is null before that and after Reset, which keeps
    /// OnIsVisibleChanged from sending messages.
    /// </summary>
    private string? mFilterID;

    #endregion

    #region public properties

    public override ushort SettingKey { get => 9; }

    #endregion

    public FilterItemsByMaxVersionAndRendererTooltip(IMessageMediator messageMediator)
    {
        mMessageMediator = messageMediator;
    }

    void IByTypeFilterTooltip.Reset()
    {
        CancelSetVisibility();
        Hide();
        mFilterID = null;
    }

    void IByTypeFilterTooltip.Show(string filterID)
    {
        mFilterID = filterID;
        TryShowWithDelay();
    }

    Task<ByTypeFilterTooltipProcessResult> IByTypeFilterTooltip.ProcessAsync(IItemsContainer itemsContainer, CancellationToken cancellation)
    {
        return Task.Run(() => Process(itemsContainer, cancellation), cancellation);
    }

    private ByTypeFilterTooltipProcessResult Process(IItemsContainer itemsContainer, CancellationToken cancellation)
    {
        string? filterID = null;
        var versions = new HashSet<string>();
        var renderers = new HashSet<RendererInfo>();

        // Renderers are checked before versions for each item, so an item that completes both
        // pairs selects the renderer filter. Example: items (R1, v1) then (R2, v2) stop on the
        // second item with the renderer filter, while (R1, v1) then (R1, v2) stop with the version
        // filter.
        foreach (var baseItem in itemsContainer.Select(r => r.Result))
        {
            cancellation.ThrowIfCancellationRequested();

            UpdateMaxRenderers(baseItem, renderers);

            if (renderers.Count == 2)
            {
                filterID = ByRendererItemsFilter.FilterID;

                break;
            }

            UpdateMaxVersions(baseItem, versions);

            if (versions.Count == 2)
            {
                filterID = ByMaxVersionItemsFilter.FilterID;

                break;
            }
        }

        // When nothing is found, including for an empty container, the result says not to show the
        // tooltip.
        return filterID.IsNotNullOrEmpty() ? 
            ByTypeFilterTooltipProcessResult.ShouldShowTooltip(this, filterID) : 
            ByTypeFilterTooltipProcessResult.ShouldNotShowTooltip(this);
    }

    public override void Start()
    {
        mMessageMediator.RegisterHandler<MainFiltersTooltipClosedMessage>(OnMainFilterTooltipClosedMessageHandler);
    }

    protected override void OnStop()
    {
        mMessageMediator.UnregisterHandler<MainFiltersTooltipClosedMessage>(OnMainFilterTooltipClosedMessageHandler);
    }

    protected override void OnIsVisibleChanged()
    {
        if (!IsVisible)
        {
            if (mFilterID.IsNotNullOrEmpty())
            {
                mMessageMediator.SendMessageAsync(new CloseFilterTooltipMessage(mFilterID!));
            }
        }
        else
        {
            if (mFilterID.IsNotNullOrEmpty())
            {
                mMessageMediator.SendMessageAsync(
                    new ShowMainFilterTooltipMessage("https://www.youtube.com/watch?v=cIpS3m3T7Sw",
                        "Use the asset type dropdown to filter assets by\n3ds Max version or renderer", mFilterID!));
            }
        }
    }

    private void UpdateMaxRenderers(IBaseItem item, HashSet<RendererInfo> renderers)
    {
        RendererInfo? renderer = null;

        // Items without a renderer property, or whose renderer is null or none, are not counted.
        if (item.FileFormatData.TryGetPropertyValue(ModelFileFormatDataProperties.Renderer, out renderer) &&
            renderer.IsNotNullOrNone())
        {
            renderers.Add(renderer);
        }
    }

    private void UpdateMaxVersions(IBaseItem item, HashSet<string> maxVersions)
    {
        string? maxVersion = null;

        if (item.FileFormatData.TryGetPropertyValue(MaxFileFormatDataProperties.MaxVersion, out maxVersion) &&
            maxVersion.IsNotNullOrEmpty())
        {
            maxVersions.Add(maxVersion);
        }
    }

    private void OnMainFilterTooltipClosedMessageHandler(MainFiltersTooltipClosedMessage message)
    {
        // Only a close of this tooltip's own filter stops it; closes for other filters are
        // ignored.
        if (string.Equals(message.FilterID, mFilterID))
        {
            Stop();
        }
    }
}
