using BelbeRio.Model.DataPersistence;
using Xunit;

namespace BelbeRio.Tests
{
    public class CustomServicesSaverTests : Drawing
    {
        // The saver creates a missing store as an empty file, which Mono's CryptoStream cannot
        // decrypt (zero-length final block); start from the store its first save would leave.
        public CustomServicesSaverTests()
        {
            EncryptConfig.encryptAndSaveToFile("[]", BelbeRio.Model.ResourceFilePath.GetResourceFilePath() + "CustomServices.txt");
        }

        [Fact]
        public void SavedServiceIsReadBackByItsKey()
        {
            PersistentKey key = CustomServicesSaver.Save(new CustomServicesSaveData("roads", "http://localhost/wms", "WMS", "1.3.0") { UserName = "user", Password = "secret" });
            CustomServicesSaver.Save(new CustomServicesSaveData("rivers", "http://localhost/wmts", "WMTS", "1.0.0"));

            Assert.True(key.IsValid());
            Assert.True(CustomServicesSaver.Get(key, out CustomServicesSaveData read));
            Assert.Equal(new[] { "roads", "http://localhost/wms", "WMS", "1.3.0", "user", "secret" },
                new[] { read.Name, read.Url, read.ServicesType, read.Version, read.UserName, read.Password });
        }

        [Fact]
        public void RenamedServiceIsFoundOnlyUnderItsNewKey()
        {
            PersistentKey key = CustomServicesSaver.Save(new CustomServicesSaveData("roads", "http://localhost/wms", "WMS", "1.3.0"));
            PersistentKey oldKey = key;

            Assert.True(CustomServicesSaver.Modify(ref key, new CustomServicesSaveData("streets", "http://localhost/wms", "WMS", "1.3.0")));

            Assert.Equal("streets", key.KeyId);
            Assert.False(CustomServicesSaver.Get(oldKey, out _));
            Assert.True(CustomServicesSaver.Get(key, out _));
        }
    }
}
