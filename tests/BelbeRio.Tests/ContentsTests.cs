/*
 * Tests the GIS contents palette view model and the zoom helpers against a live drawing. Each test
 * imports XYZ tile layers into the drawing, calls RefreshUI on the shared view model, and checks
 * that ImportedLayerList follows reordering, removal, zooming and changes of active document. The
 * palette reactor tests pair InitPaletteRector with UnInitPaletteRector in a finally block, so the
 * hook is undone even when an assert fails.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeRio.ViewModel.GISContentManagePalette;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using ZwGeoManaged;
using Xunit;

namespace BelbeRio.Tests
{
    /// <summary>
    /// Doc, the test drawing, comes from the Drawing base class.
    /// </summary>
    public class ContentsTests : Drawing
    {
        /// <summary>
        /// Builds an XYZ layer with a file tile template and optional extents, then asserts that
        /// ImportToDb succeeded. With no extents, MapExtents stays null.
        /// </summary>
        private static void Import(string name, ZwMapBoundingBoxManaged extents = null)
        {
            var layer = new FavoriteLayerManaged { Name = name, Type = "XYZ", Url = "file:///tiles/{z}/{x}/{y}.png", MapExtents = extents };
            Assert.True(layer.ImportToDb());
        }

        [Fact]
        public void ContentsListFollowsTheDrawingsMapLayers()
        {
            Import("first");
            Import("second");
            // Instance is a shared object, so the test calls RefreshUI before each check to read
            // the layer list back from the drawing.
            GISContentManagePaletteVM vm = GISContentManagePaletteVM.Instance;
            vm.RefreshUI();
            Assert.Equal(new[] { "first", "second" }, vm.ImportedLayerList.Select(l => l.Name));

            // Moving the first entry down swaps the two layers, and the remove below then drops
            // "second".
            vm.MoveDownCommand.Execute(vm.ImportedLayerList[0]);
            vm.RefreshUI();
            Assert.Equal(new[] { "second", "first" }, vm.ImportedLayerList.Select(l => l.Name));

            vm.RemoveCommand.Execute(vm.ImportedLayerList[0]);
            vm.RefreshUI();
            Assert.Equal(new[] { "first" }, vm.ImportedLayerList.Select(l => l.Name));
        }
    

        [Fact]
        public void ZoomToShowsTheLayerInDrawingUnits()
        {
            Database db = Doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Setting EPSG:3857 on model space makes drawing units Web Mercator metres, so the
                // zoom must convert the layer's degree extents.
                var location = new GeoLocationData { BlockId = SymbolUtilityServices.GetBlockModelSpaceId(db), CoordinateSystem = "EPSG:3857" };
                location.UpdateTransformationMatrix();
                location.postToDb();
                trans.AddNewlyCreatedDBObject(location, true);
                trans.Commit();
            }
            // The extents are a one-degree box in EPSG:4326 longitude and latitude.
            Import("roads", new ZwMapBoundingBoxManaged("EPSG:4326", new ZwMapRectangleManaged { MinX = 116, MinY = 39, MaxX = 117, MaxY = 40 }));
            GISContentManagePaletteVM vm = GISContentManagePaletteVM.Instance;
            vm.RefreshUI();

            vm.ZoomToCommand.Execute(vm.ImportedLayerList.Single());

            using (ViewTableRecord view = Doc.Editor.GetCurrentView())
            {
                // The expected centre is the midpoint of the box once projected to Web Mercator.
                // The height equals the projected span of 39 to 40 degrees north, which is about
                // 144270.71 m. Values are compared to one decimal place.
                Assert.Equal(12968720.68, view.CenterPoint.X, 1);
                Assert.Equal(4793806.92, view.CenterPoint.Y, 1);
                Assert.Equal(144270.71, view.Height, 1);
            }
        }
    

        [Fact]
        public void ZoomToObjectsFitsTheObjectsAloneAndKeepsTheViewWithoutThem()
        {
            ObjectId id;
            using (Transaction trans = Doc.Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)trans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Doc.Database), OpenMode.ForWrite);
                id = space.AppendEntity(new Line(new Point3d(1000, 1000, 0), new Point3d(1010, 1020, 0)));
                trans.Commit();
            }

            // The second call passes an empty list. The assertions show that it leaves the view
            // fitted to the line from the first call.
            BelbeRio.Utility.ViewTableHelper.ZoomToObjects(Doc.Editor, new List<ObjectId> { id });
            BelbeRio.Utility.ViewTableHelper.ZoomToObjects(Doc.Editor, new List<ObjectId>());

            using (ViewTableRecord view = Doc.Editor.GetCurrentView())
            {
                // The view is the line's extents with no margin: a width of 10, a height of 20 and
                // a centre at their midpoint.
                Assert.Equal(new Point2d(1005, 1010), view.CenterPoint);
                Assert.Equal(10, view.Width);
                Assert.Equal(20, view.Height);
            }
        }

        [Fact]
        public void ContentsFollowTheActiveDrawingOnceTheReactorRuns()
        {
            Import("first");
            // Once the reactor is running, no RefreshUI call is made. The new empty drawing clears
            // the list, and activating Doc again brings "first" back.
            Commands.InitPaletteRector();
            var other = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.Add((string)null);
            try
            {
                Assert.Empty(GISContentManagePaletteVM.Instance.ImportedLayerList);
                EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = Doc;
                Assert.Equal("first", GISContentManagePaletteVM.Instance.ImportedLayerList.Single().Name);
            }
            finally
            {
                Commands.UnInitPaletteRector();
                EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.Close(other);
            }
        }

        [Fact]
        public void ReactorStartsWithNoDrawingOpen()
        {
            // Closing Doc leaves no drawing open, so starting the reactor must still succeed and
            // give an empty list.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.Close(Doc);
            try
            {
                Commands.InitPaletteRector();
                Assert.Empty(GISContentManagePaletteVM.Instance.ImportedLayerList);
            }
            finally
            {
                Commands.UnInitPaletteRector();
            }
        }
    }
}
