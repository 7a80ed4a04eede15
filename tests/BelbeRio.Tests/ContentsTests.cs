using System.Linq;
using BelbeRio.ViewModel.GISContentManagePalette;
using ZwGeoManaged;
using Xunit;

namespace BelbeRio.Tests
{
    public class ContentsTests : Drawing
    {
        private static void Import(string name)
        {
            var layer = new FavoriteLayerManaged { Name = name, Type = "XYZ", Url = "file:///tiles/{z}/{x}/{y}.png" };
            Assert.True(layer.ImportToDb());
        }

        [Fact]
        public void ContentsListFollowsTheDrawingsMapLayers()
        {
            Import("first");
            Import("second");
            GISContentManagePaletteVM vm = GISContentManagePaletteVM.Instance;
            vm.RefreshUI();
            Assert.Equal(new[] { "first", "second" }, vm.ImportedLayerList.Select(l => l.Name));

            vm.MoveDownCommand.Execute(vm.ImportedLayerList[0]);
            vm.RefreshUI();
            Assert.Equal(new[] { "second", "first" }, vm.ImportedLayerList.Select(l => l.Name));

            vm.RemoveCommand.Execute(vm.ImportedLayerList[0]);
            vm.RefreshUI();
            Assert.Equal(new[] { "first" }, vm.ImportedLayerList.Select(l => l.Name));
        }
    }
}
