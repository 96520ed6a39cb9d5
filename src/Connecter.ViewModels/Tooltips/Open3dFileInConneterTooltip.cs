using Connecter.Components.ModelsVisualizer;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Tooltips;
using System;

namespace Connecter.ViewModels.Tooltips
{
    /// <summary>
    /// Tells the user, on a selected asset the interactive preview can show, that Space opens it.
    /// Once the interactive preview has been opened the tip is no longer needed and stops.
    /// </summary>
    internal class Open3dFileInConneterTooltip : ItemSelectionTooltipBase
    {
        private readonly IModelsVisualizerPresenterService mModelsVisualizer;

        public override ushort SettingKey { get { return GettingStartedSettingKeys.ShowOpen3dFileInIxsavoTooltip; } }

        protected override TooltipData TooltipData
        {
            get { return new TooltipData(TooltipMessages.Open3dFileInConneter, null); }
        }

        public Open3dFileInConneterTooltip(ICurrentStateService stateService, IMessageMediator messageMediator, IModelsVisualizerPresenterService modelsVisualizer)
            : base(stateService, messageMediator)
        {
            mModelsVisualizer = modelsVisualizer;
        }

        public override void Start()
        {
            base.Start();
            mModelsVisualizer.ToolOpened += OnModelsVisualizerToolOpenedEventHandler;
        }

        protected override void OnStop()
        {
            base.OnStop();
            mModelsVisualizer.ToolOpened -= OnModelsVisualizerToolOpenedEventHandler;
        }

        protected override bool TargetsItem(IBaseItem item)
        {
            return mModelsVisualizer.CanVisualize(item.Extension);
        }

        private void OnModelsVisualizerToolOpenedEventHandler(object sender, EventArgs e)
        {
            Stop();
        }
    }
}
