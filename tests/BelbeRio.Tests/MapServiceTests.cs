/*
 * Exercises GISMapCustomServiceInfo's capabilities parsing. A WMTS document read from a local file
 * URI becomes layer models, whose tile matrix set extent is projected into that set's CRS. A
 * missing address yields no layers, and a WMS server node carries no UID.
 */
using System;
using System.IO;
using BelbeRio.Model;
using EvnoTec.ZaldeLix.DatabaseServices;
using Xunit;

namespace BelbeRio.Tests
{
    public class MapServiceTests : Drawing
    {
        /// <summary>
        /// One layer whose bounding box is in EPSG:4326 and which links to a single Web Mercator
        /// tile matrix set with one level.
        /// </summary>
        private const string Wmts = @"<Capabilities xmlns=""http://www.opengis.net/wmts/1.0"" xmlns:ows=""http://www.opengis.net/ows/1.1"" version=""1.0.0"">
  <Contents>
    <Layer>
      <ows:Title>Roads</ows:Title>
      <ows:BoundingBox crs=""EPSG:4326""><ows:LowerCorner>116 39</ows:LowerCorner><ows:UpperCorner>117 40</ows:UpperCorner></ows:BoundingBox>
      <ows:Identifier>roads</ows:Identifier>
      <Style isDefault=""true""><ows:Identifier>default</ows:Identifier></Style>
      <TileMatrixSetLink><TileMatrixSet>GoogleMapsCompatible</TileMatrixSet></TileMatrixSetLink>
    </Layer>
    <TileMatrixSet>
      <ows:Identifier>GoogleMapsCompatible</ows:Identifier>
      <ows:SupportedCRS>urn:ogc:def:crs:EPSG::3857</ows:SupportedCRS>
      <TileMatrix>
        <ows:Identifier>0</ows:Identifier>
        <ScaleDenominator>559082264.0287178</ScaleDenominator>
        <TopLeftCorner>-20037508.3427892 20037508.3427892</TopLeftCorner>
        <TileWidth>256</TileWidth><TileHeight>256</TileHeight><MatrixWidth>1</MatrixWidth><MatrixHeight>1</MatrixHeight>
      </TileMatrix>
    </TileMatrixSet>
  </Contents>
</Capabilities>";

        [Fact]
        public void WmtsLayerTakesTheExtentOfItsTileMatrixSet()
        {
            string file = Path.Combine(ConfigDir, "wmts.xml");
            File.WriteAllText(file, Wmts);
            var service = new GISMapCustomServiceInfo { ServiceUrl = new Uri(file).AbsoluteUri, Type = MapLayerType.WMTS };

            service.GetManagedCapabilitiesXML();

            GISMapLayerModel layer = Assert.Single(service.Layers);
            Assert.Equal("roads", layer.LayerIdentifier);
            Assert.Equal("EPSG:4326", layer.LayerCRS);
            layer.FindLayerStyleMatrixSetNode(out GISMapLayerModel layerNode, out GISMapLayerModel styleNode, out GISMapLayerModel setNode);
            Assert.Equal("GoogleMapsCompatible", setNode.LayerName);
            Assert.Equal("urn:ogc:def:crs:EPSG::3857", layerNode.LayerCRS);
            // 116..117 E, 39..40 N in Web Mercator metres.
            Assert.Equal(12913060.93, layerNode.MapExtent.MinPoint.X, 1);
            Assert.Equal(13024380.42, layerNode.MapExtent.MaxPoint.X, 1);
            Assert.Equal(4721671.57, layerNode.MapExtent.MinPoint.Y, 1);
            Assert.Equal(4865942.28, layerNode.MapExtent.MaxPoint.Y, 1);
        }

        [Fact]
        public void UnreadableAddressLeavesNoLayers()
        {
            var service = new GISMapCustomServiceInfo { ServiceUrl = new Uri(Path.Combine(ConfigDir, "missing.xml")).AbsoluteUri, Type = MapLayerType.WMS };

            // A file that does not exist leaves Layers empty instead of throwing.
            service.GetManagedCapabilitiesXML();

            Assert.Empty(service.Layers);
        }

        [Fact]
        public void ServerNodeOfAWmsServiceHasNoLayerUid()
        {
            // Only the data type, map type and an empty service info are set, and UID stays null
            // or empty for such a server node.
            var server = new GISMapLayerModel { DataType = GISMapLayerModelType.Server, MapType = MapLayerType.WMS, ServiceInfo = new GISMapCustomServiceInfo() };

            Assert.True(string.IsNullOrEmpty(server.UID));
        }
    }
}
