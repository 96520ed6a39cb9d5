using System;

namespace Connecter.Components.TagsExporter
{
    /// <summary>
    /// This interface provides status of an ExportTagsAction
    /// </summary>
    internal interface IExportTagsActionProcessingStatus
    {
        /// <summary>
        /// Gets the total number of tags in the source Workspace
        /// </summary>
        int AllTagsCount { get; }

        /// <summary>
        /// Gets the total number of items in the source Workspace
        /// </summary>
        int AllItemsCount { get; }

        /// <summary>
        /// Gets the number of processed tags until now
        /// </summary>
        int CurrentTagsCount { get; }

        /// <summary>
        /// Gets the number of attached items that have been processed until now
        /// </summary>
        int CurrentItemsCount { get; }

        /// <summary>
        /// Gets the current elapsed time
        /// </summary>
        TimeSpan ProcessingTime { get; }
    }
}
