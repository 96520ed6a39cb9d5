/*
 * Links a tooltip to the multi-image viewer tool. Start subscribes to the presenter's open and
 * close events and to the closed message on the message bus, and OnStop removes those same three
 * handlers. Opening the tool calls Show and closing it calls Hide, with CanShow letting the
 * tooltip appear only while the tool is open. When the tooltip becomes visible it sends a show
 * message on the bus. A closed message stops the tooltip.
 */
using Connecter.Components.MultiImageViewer;
using System;
using System.ComponentModel.Composition;
using Connecter.Tooltips;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    [Export(typeof(ITooltip)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ImageDifferencesViewerTooltip : TooltipBase
    {
        private readonly IMultiImageViewerPresenterService mPresenter;

        /// <summary>
        /// Constant key for this tooltip, returned unchanged on every call.
        /// </summary>
        public override ushort SettingKey
        {
            get { return 13; }
        }

        [ImportingConstructor]
        public ImageDifferencesViewerTooltip(IMultiImageViewerPresenterService presenter)
        {
            mPresenter = presenter;
        }

        public override void Start()
        {
            // Any handler added here must also be removed in OnStop so the presenter holds no
            // handlers after the tooltip stops.
            mPresenter.ToolOpened += OnTileViewerOpenedEventHandler;
            mPresenter.ToolClosed += OnTileViewerClosedEventHandler;
            MessageBus.RegistedMessageHandler<ImageDifferencesViewerTooltipClosedMessage>(OnTooltipClosedMessageHandler);
        }

        protected override void OnStop()
        {
            mPresenter.ToolOpened -= OnTileViewerOpenedEventHandler;
            mPresenter.ToolClosed -= OnTileViewerClosedEventHandler;
            MessageBus.UnregistedMessageHandler<ImageDifferencesViewerTooltipClosedMessage>(OnTooltipClosedMessageHandler);
        }

        protected override bool CanShow()
        {
            // Show is gated by this check, so the tooltip appears only while the tool is open.
            return mPresenter.IsToolOpened;
        }

        protected override void OnIsVisibleChanged()
        {
            // The message is sent only when the tooltip becomes visible, not when it is hidden.
            if (IsVisible)
            {
                MessageBus.SendMessage(new ShowImageDifferencesViewerTooltipMessage());
            }
        }

        #region Event handler

        private void OnTileViewerClosedEventHandler(object sender, EventArgs e)
        {
            Hide();
        }

        private void OnTileViewerOpenedEventHandler(object sender, EventArgs e)
        {
            Show();
        }

        private void OnTooltipClosedMessageHandler(ImageDifferencesViewerTooltipClosedMessage m)
        {
            // Stop is called as soon as the closed message arrives on the bus.
            Stop();
        }

        #endregion
    }
}
