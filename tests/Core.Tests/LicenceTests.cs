/*
 * Checks that the licence manager stays unregistered when the service configuration is bad or the
 * server does not answer. Also checks that sign-in without a service leaves the user signed out.
 */
using System;
using System.Threading;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using Xunit;

namespace Core.Tests
{
    [Collection("CoreData")]
    public class LicenceTests
    {
        [Fact]
        public void LicenceStaysUnregisteredWhenTheServiceRefusesOrIsMisconfigured()
        {
            var settings = YCTSettings.Instance;
            try
            {
                settings.EnabledLicenseService = true;
                settings.LicenseServiceConfig = "{\"serverIp\":\"127.0.0.1\",\"serverPort\":0}";
                // Port 0 is refused as a malformed configuration.
                var error = Assert.Throws<Exception>(() => LicenseManager.Instance.start());
                Assert.Equal("服务器配置格式错误", error.Message);
                Assert.False(LicenseManager.Instance.Registered);

                settings.LicenseServiceConfig = "{\"serverIp\":\"127.0.0.1\",\"serverPort\":9,\"applicationNoHash\":\"x\"}";
                LicenseManager.Instance.start();
                Assert.True(LicenseManager.Instance.Started);
                Thread.Sleep(3600);
                Assert.False(LicenseManager.Instance.Registered);
                Assert.False(LicenseManager.Instance.Connected);
            }
            finally
            {
                settings.EnabledLicenseService = false;
                settings.LicenseServiceConfig = null;
                // Starts again with the service disabled and no configuration, so the shared
                // singleton no longer points at the test server.
                LicenseManager.Instance.start();
            }
        }

        [Fact]
        public void SignInWithoutTheServiceLeavesTheUserSignedOut()
        {
            var login = LoginHelper.Instance;
            login.GetLoginQrcode();
            Assert.NotNull(login.QrcodeVo);
            login.TryLogin();
            Assert.False(login.IsLogin);
            Assert.Equal(LoginStatus.Fail, login.LoginVo.status);
            login.OfflineLogin("wrong code");
            Assert.False(login.IsLogin);
        }
    }
}
