/*
 * Defines a getting-started tooltip tied to a stored setting key, supplying its message and video
 * link and targeting only items for which IsMaxFile returns true.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Messaging;

namespace Connecter.ViewModels.Tooltips
{
    internal class DragAndDropMaxFileTooltip : ItemSelectionTooltipBase
    {
        /// <summary>
        /// Links this tooltip to its stored getting-started setting.
        /// </summary>
        public override ushort SettingKey { get { return Connecter.Tooltips.GettingStartedSettingKeys.DragAndDropMaxFileTooltip; } }

        /// <summary>
        /// Each read builds a new TooltipData that pairs the message text with a video link.
        /// </summary>
        protected override TooltipData TooltipData
        {
            get
            {
                return new TooltipData("Just drag & drop in 3ds Max to start enjoying the\nstreamlined workflows of Connecter's Max integration.\n\nAlso works with materials(*.mat) assets.", "https://www.youtube.com/watch?v=UVJDgXazgQU");
            }
        }

        /// <summary>
        /// Both dependencies pass straight to the base constructor, and this class keeps no state
        /// of its own.
        /// </summary>
        public DragAndDropMaxFileTooltip(ICurrentStateService sateService, IMessageMediator messageMediator) : base(sateService, messageMediator)
        {
        }

        protected override bool TargetsItem(IBaseItem item)
        {
            // Only items for which IsMaxFile returns true target this tooltip.
            return item.IsMaxFile();
        }
    }
}
