/*
 * Links a tooltip to the tile viewer tool. Once started, it shows when the presenter reports the
 * tool opened and hides when the tool closes. A TileViewerTooltipClosedMessage stops it. Start and
 * OnStop attach and detach the same three handlers, so any handler added to one must be added to
 * the other. Becoming visible broadcasts a ShowTileViewerTooltipMessage.
 */
using System;
using System.ComponentModel.Composition;

using Connecter;
using Connecter.Components.TileViewer;
using Connecter.Tooltips;

namespace Connecter.ViewModels.TileViewer
{
    /// <summary>
    /// NonShared gives each import its own instance, so each instance keeps its own subscriptions.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export(typeof(ITooltip))]
    internal class TileViewerTooltip : TooltipBase
    {
        private readonly ITileViewerPresenterService mPresenter;

        public override ushort SettingKey
        {
            get { return 11; }
        }

        [ImportingConstructor]
        public TileViewerTooltip( ITileViewerPresenterService presenter )
        {
            mPresenter = presenter;
        }

        public override void Start()
        {
            mPresenter.ToolOpened += OnTileViewerOpenedEventHandler;
            mPresenter.ToolClosed += OnTileViewerClosedEventHandler;
            MessageBus.RegistedMessageHandler<TileViewerTooltipClosedMessage>( OnTooltipClosedMessageHandler );
        }

        protected override void OnStop()
        {
            mPresenter.ToolOpened -= OnTileViewerOpenedEventHandler;
            mPresenter.ToolClosed -= OnTileViewerClosedEventHandler;
            MessageBus.UnregistedMessageHandler<TileViewerTooltipClosedMessage>( OnTooltipClosedMessageHandler );
        }


        /// <summary>
        /// The tooltip can be shown only while the tile viewer tool is open.
        /// </summary>
        protected override bool CanShow()
        {
            return mPresenter.IsToolOpened;
        }

        protected override void OnIsVisibleChanged()
        {
            // Only the change to visible is announced; hiding sends no message.
            if ( IsVisible )
            {
                MessageBus.SendMessage( new ShowTileViewerTooltipMessage() );
            }
        }

        private void OnTileViewerClosedEventHandler( Object sender, EventArgs e )
        {
            Hide();
        }

        private void OnTileViewerOpenedEventHandler( Object sender, EventArgs e )
        {
            Show();
        }

        /// <summary>
        /// Closing the tooltip stops it rather than only hiding it.
        /// </summary>
        private void OnTooltipClosedMessageHandler( TileViewerTooltipClosedMessage m )
        {
            Stop();
        }
    }

    class TileViewerTooltipClosedMessage : IMessage
    {
    }

    class ShowTileViewerTooltipMessage : IMessage
    {
    }
}
