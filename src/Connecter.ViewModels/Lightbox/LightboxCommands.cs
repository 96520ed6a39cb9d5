/*
 * Defines lightbox commands: a context menu entry that toggles fullscreen and labels itself by the
 * current state, and a base for drop-handling commands whose visibility follows the lightbox
 * context. The base subscribes to ContextChanged on construction and unsubscribes on dispose.
 */
using Connecter.DragDrop;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Items;
using System;
using System.Windows;

namespace Connecter.ViewModels.Lightbox
{
    class EntereFullScreenItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        readonly LightboxViewModel mLightboxViewModel;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.PreviewAsset;

        public EntereFullScreenItemsContextMenuCommand(LightboxViewModel lightboxViewModel)
        {
            mLightboxViewModel = lightboxViewModel;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The label is chosen each time the status is requested, so it matches the fullscreen
            // state when the menu is built.
            if (mLightboxViewModel.IsInFullscreen == false)
            {
                return CommandStatus.Enabled("Fullscreen");
            }
            else
            {
                return CommandStatus.Enabled("Exit Fullscreen");
            }
        }
                
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mLightboxViewModel.ToggleFullscreen();
        }       
    }

    abstract class LightboxItemsCommandBase : DropHandlingViewModelCommand
    {
        protected readonly LightboxViewModel mLightboxViewModel;        

        public LightboxItemsCommandBase(string title, IconConfiguration iconConfiguration, LightboxViewModel lightboxViewModel) : base(title, false)
        {
            // Commands start hidden and are re-evaluated only when ContextChanged fires.
            mIsVisible = false;
            mIconConfiguration = iconConfiguration;
            mLightboxViewModel = lightboxViewModel;

            mLightboxViewModel.ContextChanged += OnLightboxViewModelContextChangedEventHandler;
        }

        protected abstract bool SupportsContext(LightboxContext context);

        void RefreshVisibility()
        {
            // Hidden while there is no context, so SupportsContext is never called with null.
            this.IsVisible = mLightboxViewModel.Context != null && SupportsContext(mLightboxViewModel.Context);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribing stops the lightbox view model from holding and refreshing a disposed
            // command.
            mLightboxViewModel.ContextChanged -= OnLightboxViewModelContextChangedEventHandler;
        }

        void OnLightboxViewModelContextChangedEventHandler(object sender, EventArgs e)
        {
            RefreshVisibility();
        }
    }
}
