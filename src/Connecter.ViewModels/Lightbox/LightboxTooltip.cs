/*
 * A tooltip that shows while the lightbox is open and hides when it closes. Start subscribes to
 * the presenter's open and close events and to LightboxTooltipClosedMessage, and OnStop removes
 * those same three subscriptions. CanShow allows display only while the lightbox is open. Each
 * time the tooltip becomes visible it broadcasts ShowLightboxTooltipMessage, and receiving the
 * closed message stops the tooltip.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.Tooltips;
using Connecter.Components.Lightbox;

namespace Connecter.ViewModels.Lightbox
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ITooltip))]
    internal class LightboxTooltip : TooltipBase
    {
        private readonly ILightboxPresenterService mLightboxPresenterService;

        public override ushort SettingKey => 10;

        [ImportingConstructor]
        public LightboxTooltip(ILightboxPresenterService lightboxPresenterService)
        {
            mLightboxPresenterService = lightboxPresenterService;
        }

        public override void Start()
        {
            mLightboxPresenterService.ToolOpened += OnLightboxOpenedEventHandler;
            mLightboxPresenterService.ToolClosed += OnLightboxClosedEventHandler;
            // Lets another party end this tooltip by sending the closed message, which calls Stop.
            MessageBus.RegistedMessageHandler<LightboxTooltipClosedMessage>(OnLightboxTooltipClosedMessageHandler);
        }

        protected override void OnStop()
        {
            mLightboxPresenterService.ToolOpened -= OnLightboxOpenedEventHandler;
            mLightboxPresenterService.ToolClosed -= OnLightboxClosedEventHandler;
            MessageBus.UnregistedMessageHandler<LightboxTooltipClosedMessage>(OnLightboxTooltipClosedMessageHandler);
        }

        protected override bool CanShow()
        {
            return mLightboxPresenterService.IsLightboxOpened;
        }

        protected override void OnIsVisibleChanged()
        {
            // Only the change to visible sends a message; hiding sends nothing.
            if (IsVisible == true)
            {
                MessageBus.SendMessage(new ShowLightboxTooltipMessage());
            }
        }

        private void OnLightboxClosedEventHandler(object sender, EventArgs e)
        {
            Hide();
        }

        private void OnLightboxOpenedEventHandler(object sender, EventArgs e)
        {
            Show();
        }

        private void OnLightboxTooltipClosedMessageHandler(LightboxTooltipClosedMessage m)
        {
            Stop();
        }
    }

    internal class LightboxTooltipClosedMessage : IMessage { }
    internal class ShowLightboxTooltipMessage : IMessage { }
}
