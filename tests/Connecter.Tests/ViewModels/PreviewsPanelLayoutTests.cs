using System;
using Connecter.ViewModels;
using Moq;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The previews panel's split comes from the settings before the panel's first layout (the
    /// settings component starts before the main window shows), and that layout keeps it. The
    /// layout manager's layout data is driven as RestoreLayout and the first SizeChanged drive it:
    /// the managers themselves take WPF's SizeChangedInfo and don't load under Mono.
    /// </summary>
    public class PreviewsPanelLayoutTests
    {
        [Fact]
        public void A_split_restored_before_the_first_layout_outlasts_it()
        {
            var type = Type.GetType("Connecter.Views.PreviewsPanelLayoutManagerBase+LayoutData, Connecter.Views", true);
            var layoutData = Activator.CreateInstance(type);
            type.GetMethod("SetViewModel").Invoke(layoutData, new object[] { new Mock<IPreviewsPanelMainViewModel>().Object });

            type.GetMethod("Restore").Invoke(layoutData, new object[] { 600d, 588d });
            type.GetMethod("Initialize").Invoke(layoutData, new object[] { 1200d });

            Assert.Equal(600d, type.GetProperty("SinglePreviewsPanelSize").GetValue(layoutData));
            Assert.Equal(588d, type.GetProperty("MultiPreviewsPanelSize").GetValue(layoutData));
        }

        [Fact]
        public void A_small_resize_grows_the_multi_pane_by_the_same_amount()
        {
            var type = Type.GetType("Connecter.Views.PreviewsPanelLayoutManagerBase+LayoutData, Connecter.Views", true);
            var layoutData = Activator.CreateInstance(type);
            type.GetMethod("SetViewModel").Invoke(layoutData, new object[] { new Mock<IPreviewsPanelMainViewModel>().Object });

            type.GetMethod("Restore").Invoke(layoutData, new object[] { 600d, 588d });
            type.GetMethod("Adjust").Invoke(layoutData, new object[] { 1210d });

            Assert.Equal(600d, type.GetProperty("SinglePreviewsPanelSize").GetValue(layoutData));
            Assert.Equal(598d, type.GetProperty("MultiPreviewsPanelSize").GetValue(layoutData));
        }
    }
}
