/*
 * Checks three things: how coordinate systems are stored in the drawing, the remove command's
 * message when the drawing has no geolocation, and that the geolocation dialog's view model starts
 * from a GeoLocationData committed to the drawing's model space.
 */
using BelbeRio.Utility;
using BelbeRio.ViewModel.GeoLocationWindow;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Xunit;

namespace BelbeRio.Tests
{
    public class CoordinateSystemTests : Drawing
    {
        [Fact]
        public void NewCoordinateSystemReplacesTheStoredOne()
        {
            string first = GeoCoordinateSystem.Create("4326").WktRepresentation;
            string second = GeoCoordinateSystem.Create("3857").WktRepresentation;

            // Writing twice under the same key must leave only the second name and WKT, returned
            // as a name-then-text pair, while a key never written gives an empty result.
            ZwDatabaseHelper.SetCoordianteSystem(first, "First", "ZWGIS_CRS");
            ZwDatabaseHelper.SetCoordianteSystem(second, "Second", "ZWGIS_CRS");

            Assert.Equal(new[] { "Second", second }, ZwDatabaseHelper.GetCoordianteSystem("ZWGIS_CRS"));
            Assert.Empty(ZwDatabaseHelper.GetCoordianteSystem("OTHER"));
        }

        [Fact]
        public void RemoveWithoutGeolocationTellsAndStops()
        {
            // With no geolocation in the drawing, the command returns false and the not-found text
            // must appear on CommandLine.
            Assert.False(Commands.MapCSRWindow());
            Assert.Contains(Properties.BelbeRioRes.IDS_GEO_REMOVE_CS_NOT_FOUND, CommandLine.ToString());
        }

        [Fact]
        public void GeolocationDialogStartsFromTheDrawing()
        {
            Database db = Doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var location = new GeoLocationData
                {
                    BlockId = SymbolUtilityServices.GetBlockModelSpaceId(db),
                    CoordinateSystem = "EPSG:32650",
                    DesignPoint = new Point3d(10, 20, 0),
                    ReferencePoint = new Point3d(500000, 4416658, 0),
                    NorthDirection = new Vector2d(-1, 1),
                };
                location.UpdateTransformationMatrix();
                location.postToDb();
                trans.AddNewlyCreatedDBObject(location, true);
                Point3d lonLat = location.TransformToLonLatAlt(location.DesignPoint);
                db.Longitude = lonLat.X;
                db.Latitude = lonLat.Y;
                trans.Commit();
            }

            var vm = new GeoLocationWindowVM("EPSG:32650");

            // Easting 500000 is the UTM false easting, which lies on the central meridian of zone
            // 50N at 117 degrees east, hence the expected longitude; the north vector (-1, 1)
            // points 135 degrees from the X axis.
            Assert.Equal(117, (double)vm.InputLatitudeAndLongitude.Longitude, 3);
            Assert.Equal(39.9, (double)vm.InputLatitudeAndLongitude.Latitude, 3);
            Assert.Equal(10, (double)vm.InputInsertPoint.X);
            Assert.Equal(135, (double)vm.InputNorthAngle.Angle, 6);
            Assert.Equal("WGS 84 / UTM zone 50N", vm.InputCoordiante.Name);
            Assert.True(vm.InputCoordiante.IsProjection);
        }
    }
}
