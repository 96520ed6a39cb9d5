using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Teamwork;
using Connecter.Teamwork.HostedWorkspace;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The hosted workspace's local settings file, kept through the Model's CommonSettingsProvider
    /// in a folder the test makes.
    /// </summary>
    public class HostedTeamworkSettingsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "HostedTeamworkSettings_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private HostedTeamworkSettings Open()
        {
            var settings = new HostedTeamworkSettings(new CommonSettingsProvider(new FileSystem()), null, DirectoryPath.Create(mDirectory));
            settings.Initialize(DirectoryPath.Create(mDirectory));
            return settings;
        }

        /// <summary>
        /// A changed password of the signed-in user is written to the settings file, so the next
        /// start signs in with it.
        /// </summary>
        [Fact]
        public async Task AChangedPasswordIsKeptForTheNextStart()
        {
            var settings = Open();
            var user = new HostedTeamworkWorkspaceUser(7, Guid.NewGuid(), "ann@example.com", "Ann",
                UserAuthenticationMethod.ForPassword(HosteamTeamworkPasswordFactory.Create("old", settings.PasswordEntropy)));
            settings.SetStartupData(StartupData.Create(user));
            user.UpdateAuthenticationMethod(UserAuthenticationMethod.ForPassword(HosteamTeamworkPasswordFactory.Create("new", settings.PasswordEntropy)));

            Assert.True(await settings.TryUpdateAuthenticationForUserAsync(user));

            var loaded = await Open().TryLoadStartupDataAsync();
            Assert.Equal("new", loaded.User.AuthenticationMethod.Password.Value);
        }
    }
}
