using System.Collections.Generic;
using Connecter.ViewModels;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The settings window's tab switching, raised through NotifyingPropertyChangeObject's
    /// expression form of OnPropertyChanged.
    /// </summary>
    public class ApplicationSettingsViewModelTests
    {
        [Fact]
        public void SwitchingTabRaisesSelectedTabIndexOnlyOnChange()
        {
            var vm = new ApplicationSettingsViewModel();
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            vm.SwitchToGeneralTab();
            vm.SwitchToGeneralTab();
            vm.SwitchToFileTypesTab();

            Assert.Equal(new[] { "SelectedTabIndex", "SelectedTabIndex" }, raised);
            Assert.Equal(0, vm.SelectedTabIndex);
        }
    }
}
