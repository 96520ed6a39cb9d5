using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Items.CustomProperties;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Item details' custom properties: Remove (RemoveCustomPropertyViewModel's entries) takes one
    /// property off the asset through the custom properties manager; values are stored as text
    /// that reads back the same.
    /// </summary>
    public class ItemCustomPropertiesTests
    {
        [Fact]
        public void RemovingOnePropertyDeletesItsStoredInstanceAndTakesItOffTheItem()
        {
            var item = new BaseItemFactory(new FileSystem()).CreateBaseItemFor(FilePath.Create(Path.Combine(Path.GetTempPath(), "chair.max")));
            var supplier = new CustomPropertyInstance(7, Guid.NewGuid(), new CustomPropertyDefinition(1, Guid.NewGuid(), "Supplier", CustomPropertyType.ShortText), "Oakworks");
            var finish = new CustomPropertyInstance(8, Guid.NewGuid(), new CustomPropertyDefinition(2, Guid.NewGuid(), "Finish", CustomPropertyType.ShortText), "matte");
            new TransactionManager().ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, tx => item.LoadCustomProperties(tx, new[] { supplier, finish })).Wait();
            var stored = CustomPropertyInstanceEntity.Create(item, supplier.Definition, new CustomPropertyInstanceEntityValue { NonSharedValue = "Oakworks" });
            var instances = new Mock<ICustomPropertyInstancesDataProvider>();
            instances.Setup(p => p.GetByID(7)).Returns(stored);
            var command = new Mock<IWorkspaceCommandContext>();
            command.Setup(c => c.GetDataProvider<ICustomPropertyInstancesDataProvider>()).Returns(instances.Object);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            workspace.Setup(w => w.StartWorkspaceCommandAsync(It.IsAny<WorkspaceCommandOptions>(), It.IsAny<Action<IWorkspaceCommandContext>>()))
                .Returns((WorkspaceCommandOptions o, Action<IWorkspaceCommandContext> a) => { a(command.Object); return Task.CompletedTask; });
            var manager = new ItemCustomPropertiesManager(new Mock<ISettingsManager>().Object, new TransactionManager(), new Mock<ICataloguedItemsContainer>().Object,
                workspace.Object, new CustomPropertyDefinitionsContainer(), new Mock<IPermissionsManager>().Object);
            IEnumerable<ICustomPropertyInstance> removed = null;
            item.CustomPropertiesRemoved += (s, e) => removed = e.Value;

            manager.RemoveCustomPropertyFromItemAsync(item, supplier).Wait();

            instances.Verify(p => p.Delete(stored), Times.Once);
            Assert.Equal(new ICustomPropertyInstance[] { finish }, item.CustomProperties);
            Assert.Equal(new ICustomPropertyInstance[] { supplier }, removed);
        }

        [Fact]
        public void A_date_value_written_under_one_culture_reads_back_whole_under_another()
        {
            var date = new DateTime(2024, 3, 5, 14, 7, 9);
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                var stored = CustomPropertyType.Date.SerializeValueToString(date);
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(date, CustomPropertyType.Date.DeserializeValueFromString(stored));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
