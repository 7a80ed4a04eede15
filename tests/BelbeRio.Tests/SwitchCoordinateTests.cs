using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using Xunit;

namespace BelbeRio.Tests
{
    public class SwitchCoordinateTests : Drawing
    {
        [Fact]
        public void PointMovesFromTheDrawingSystemIntoTheOutputSystem()
        {
            // The input system as the switch dialog stores it: its WKT on the drawing's geolocation.
            string input = GeoCoordinateSystem.Create("32650").WktRepresentation;
            string output = GeoCoordinateSystem.Create("3857").WktRepresentation;
            Database db = Doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var location = new GeoLocationData
                {
                    BlockId = SymbolUtilityServices.GetBlockModelSpaceId(db),
                    CoordinateSystem = input,
                    DesignPoint = new Point3d(10, 20, 0),
                    ReferencePoint = new Point3d(500000, 0, 0),
                };
                location.UpdateTransformationMatrix();
                location.postToDb();
                trans.AddNewlyCreatedDBObject(location, true);
                trans.Commit();
            }

            // The worker's per-point move: drawing -> longitude/latitude -> output system.
            var toOutput = GeoCoordinateSystemTransformer.Create("4326", output);
            Point3d atReference, away;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var location = (GeoLocationData)trans.GetObject(GeoLocationData.GetGeoLocationObjId(db), OpenMode.ForRead);
                atReference = toOutput.transformPoint(location.TransformToLonLatAlt(new Point3d(10, 20, 0)));
                away = toOutput.transformPoint(location.TransformToLonLatAlt(new Point3d(1010, 5020, 0)));
            }

            // 117 E on the equator in Web Mercator metres.
            Assert.Equal(13024380.42, atReference.X, 2);
            Assert.Equal(0, atReference.Y, 2);
            Point3d direct = GeoCoordinateSystemTransformer.Create(input, output).transformPoint(new Point3d(501000, 5000, 0));
            Assert.Equal(direct.X, away.X, 3);
            Assert.Equal(direct.Y, away.Y, 3);
        }
    }
}
