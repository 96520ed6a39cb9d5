using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.ItemsTypeSystem;
using Connecter.UI;
using Moq;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Paging the lightbox through the visible items of an items view.
    /// </summary>
    public class LightBoxSequenceTests
    {
        private static IBaseItem Item(string extension)
        {
            var item = new Mock<IBaseItem>();
            item.Setup(i => i.Extension).Returns(FileExtension.Create(extension));
            return item.Object;
        }

        [Fact]
        public void SameTypeMove_EndsWhenTheShownItemIsNoLongerVisibleAndNoItemOfItsTypeIs()
        {
            var typeSystem = new Mock<IItemTypeSystem>();
            typeSystem.Setup(t => t.ItemTypes).Returns(new ItemType[] { new ModelItemType() });
            var view = new Mock<IItemsView>();
            view.Setup(v => v.GetVisibleItems()).Returns(new[] { Item(".obj"), Item(".obj") });
            var sequence = new ItemsViewLightBoxSequence(Item(".png"), view.Object, typeSystem.Object);

            var move = Task.Run(() => sequence.MoveToNextObjectOfTheSameTypeAsync());

            Assert.True(move.Wait(5000));
            Assert.False(move.Result);
        }
    }
}
