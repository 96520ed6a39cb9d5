/*
 * Shows a file in a MediaElement for a feedback context and fills an item info view model to
 * match. The context type decides where the file comes from: the item snapshot for Item contexts,
 * or the file path for File and ItemVersion contexts.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels.Items;

namespace Connecter.Views
{
    internal class VideoPlayerBehavior
    {
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IVersionControlSystem mVersionControlSystem;
        public FeedbackSupportingToolContext Context { get; private set; }

        public VideoPlayerBehavior(IItemTypeSystem itemTypeSystem, IVersionControlSystem versionControlSystem, FeedbackSupportingToolContext context)
        {
            mItemTypeSystem = itemTypeSystem;
            mVersionControlSystem = versionControlSystem;

            Context = context;
        }

        public async Task LoadMediaSourceAsync(MediaElement mediaElement, ItemInfoViewModel itemInfoViewModel)
        {
            // The method is async but never awaits, so all of its work runs before it returns. An
            // exception, including the one for an unknown type, is carried by the returned task.
            switch (Context.Type)
            {
                // Item contexts read the file from Context.Item; the other two cases read
                // Context.FilePath.
                case FeedbackSupportingToolContextType.Item:
                    var snapshot = Context.Item;
                    itemInfoViewModel.ShowInfo(mItemTypeSystem, snapshot);
                    // new Uri needs an absolute path here. A relative FullPath makes the Uri
                    // constructor throw.
                    mediaElement.Source = new Uri(snapshot.FilePath.FullPath);
                    break;

                case FeedbackSupportingToolContextType.File:
                    var fileBrowserContextFilePath = Context.FilePath;
                    itemInfoViewModel.ShowInfo(mItemTypeSystem, fileBrowserContextFilePath.FileName);
                    mediaElement.Source = new Uri(fileBrowserContextFilePath.FullPath);
                    break;

                case FeedbackSupportingToolContextType.ItemVersion:
                    var filePath = Context.FilePath;
                    itemInfoViewModel.ShowInfo(mItemTypeSystem, filePath.FileName);
                    mediaElement.Source = new Uri(filePath.FullPath);
                    break;
                default:
                    // Any context type other than the three handled ones ends up here, and the
                    // media source stays unchanged.
                    throw new NotSupportedException("Context type is not supported for feedback");
            }
        }
    }
}
