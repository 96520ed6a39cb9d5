/*
 * Defines ushort setting keys for the getting-started tooltips, and the tooltip contract. Each
 * tooltip carries a ushort key and reports whether it is visible and whether it was already
 * viewed. It can be started, stopped and marked as viewed, and it raises events when it finishes,
 * when its visibility changes, and to request being shown.
 */
using System;

namespace Connecter.Tooltips
{
    public static class GettingStartedSettingKeys
    {

        /// <summary>
        /// The keys run from 1 to 13 with no repeats, so a new key must take an unused value to
        /// avoid sharing a setting with an existing tooltip.
        /// </summary>
        public const ushort ShowManageExternalFilesTooltip = 1;
        public const ushort ShowSaveItemsFilterTooltips = 2;
        public const ushort ShowShowFilesInSubfoldersTooltip = 3;
        public const ushort ShowModelItemsFiltersTooltip = 4;
        public const ushort ShowOpen3dFileInIxsavoTooltip = 5;
        public const ushort DragAndDropMaxFileTooltip = 6;
        public const ushort GenerateMaxFilePreviewTooltip = 7;
        public const ushort FilterItemsByTypeTooltip = 8;
        public const ushort FilterItemsByMaxVersionAndRendererTooltip = 9;
        public const ushort LightboxTooltip = 10;
        public const ushort TileViewerTooltip = 11;
        public const ushort IntersectTagsTooltip = 12;
        public const ushort ImageDifferencesViewerTooltip = 13;

    }

    public interface ITooltip
    {
        ushort SettingKey { get; }
        bool IsVisible { get; }
        bool IsAlreadyViewed { get; }
        event EventHandler Finished;
        event EventHandler IsVisibleChanged;
        event EventHandler<ShowRequestEventArgs> ShowRequest;
        void Start();
        void Stop();

        void MarkAsAlreadyViewed();
    }
}
