/*
 * Keeps a process-wide license status by asking a license service to register this client and then
 * re-checking on a timer. start checks the configured service settings and connects. After a
 * three-second delay it runs Register on a separate thread, and the timer created with the
 * singleton drives Heartbeat every 50 seconds once Started is true. Both calls pass the returned
 * license text to checkLicense, which unwraps it with two RSA public keys and sets Registered from
 * validLicense. Failures during registration and heartbeat are logged and leave Registered false
 * instead of being thrown; start throws when the configuration is invalid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.License;

namespace Welnolia.Tormetro.Core.License
{
    class LicenseManager
    {
        /// <summary>
        /// Set only from the outcome of start, registration, heartbeat and the license checks; any
        /// failing step sets it to false.
        /// </summary>
        public bool Registered { get; private set; }
        /// <summary>
        /// Gates HeartbeatCallback, so heartbeats are skipped until start succeeds; it becomes true
        /// as soon as the registration thread is launched, before registration has finished.
        /// </summary>
        public bool Started { get; private set; } = false;

        public bool Connected
        {
            get
            {
                return licenseServiceWrap.Connected;
            }
        }

        private LicenseServiceWrap licenseServiceWrap = new LicenseServiceWrap();
        /// <summary>
        /// Decrypts the outer envelope of the license text returned by the service (see
        /// checkLicense).
        /// </summary>
        private const string publicKey = "MIIBIDANBgkqhkiG9w0BAQEFAAOCAQ0AMIIBCAKCAQEAgrKXdwl37A/Upp+YKgfkvmHAkQifrQDp1MhEmogSAyzWRapWUx3m6FPDrx/O0mR0iZI5coO7X+2cZbtlGHNzjZk+I4ghLwXfIUpRoDtqT894Qx7SbnM8TRZk7jOPOjGm6iY5/Q2B+SiJLMhATlz6qCkXzbZM970/DhD8Flix9/WQtfUZ7t4fCZ5mcuT5krOWYCWxhzTaBpaxZMTlbCiIZpRy2uYB6LolxIaFs97zD/yZ+h2masetkYlH9w2ZD7QGs4uRRH//ieSFauWh/024a2mEa6iDepaNsoKG7zzrJoOHsF12xksDbmqebkJttNhCvA2vra2D5VR7niVw9XoPyQIBAw==";
        /// <summary>
        /// Decrypts the inner license field of that envelope (see validLicense).
        /// </summary>
        private const string cns_license_publicKey = "MIIBIDANBgkqhkiG9w0QCZNHSEAZJO8AKRDKJMTZAGIRsrN8NfCvSeLFx7UbNfwO/F3YeMeEsp2870fBBuqAXyPUObZ/8DChlqraK75JU284+7S6LXFM64I+7bM6bcf1gSpmjTqWe1axdLjTzqQPB2MAvb+piTlTSEBsDyklndfij8aitOyg8kvIZExSl6F70K/uSaa+sXRx7uWFnoIea6bM8tX4eLoxy4c+UtlP3cvxHyzp/8TdqKrGvZLGThCpWQ66GCCrFdLjR97S/2O16bJoJcoaaGC4qRoHVT9nF+rtnyqJQLO2plpRKrk4K98qQN+ZGoQgJrVSaLZHqEfl+KeYTG9HtLEeRZyh9LrIXx2FNFsLiJq8EnKrrHvDK7lsCKMFEl==";
        private Timer timer;
        private Config config;
        /// <summary>
        /// The heartbeat period is HeartbeatTime minus HeartbeatAdvance seconds: (60 - 10) * 1000 =
        /// 50000 ms.
        /// </summary>
        private const int HeartbeatAdvance = 10;
        private const int HeartbeatTime = 60;
        /// <summary>
        /// Eagerly created singleton; constructing it also starts the heartbeat timer.
        /// </summary>
        public static LicenseManager Instance { get; private set; } = new LicenseManager();
        private LicenseManager()
        {
            // The first tick and each later tick come 50 s apart for the life of the instance;
            // ticks before start succeeds do nothing because Started is false.
            timer = new Timer(HeartbeatCallback, null, (HeartbeatTime - HeartbeatAdvance) * 1000, (HeartbeatTime - HeartbeatAdvance) * 1000);//注册定时器
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void start()
        {
            // With the service disabled or no configuration, nothing connects and the timer
            // callbacks stay no-ops.
            if (!YCTSettings.Instance.EnabledLicenseService || string.IsNullOrEmpty(YCTSettings.Instance.LicenseServiceConfig))
            {
                Registered = false;
                Started = false;
                return;
            }
            config = YCTSettings.Instance.LicenseServiceConfig.DeserializeObject<Config>();
            // The port must be 1 to 65534, because the upper test is strict, and the server
            // address and applicationNoHash must be non-empty; config is also kept for the
            // comparison in validLicense.
            if (config != null && !string.IsNullOrEmpty(config.applicationNoHash) && !string.IsNullOrEmpty(config.serverIp) && config.serverPort > 0 && config.serverPort < 65535)
            {
                // The raw settings string is passed to the wrapper, not the parsed Config.
                licenseServiceWrap.connect(YCTSettings.Instance.LicenseServiceConfig);
                Thread thread = new Thread(() =>
                {
                    // Registration starts three seconds after connect is issued and runs off the
                    // caller's thread, so start returns before Registered is known.
                    Thread.Sleep(3000);
                    Register();
                });
                thread.Start();
                Started = true;
            }
            else
            {
                Registered = false;
                Started = false;
                throw new System.Exception("服务器配置格式错误");
            }
        }
        /// <summary>
        /// 心跳定时回调
        /// </summary>
        /// <param name="state"></param>
        private void HeartbeatCallback(object state = null)
        {
            try
            {
                if (!Started)
                {
                    return;
                }
                Heartbeat();
            }
            catch (Exception ex)
            {
                // An exception escaping Heartbeat counts as losing the license.
                Registered = false;
                Logger.Default.Error("心跳异常", ex);
            }
        }
        /// <summary>
        /// 注册
        /// </summary>
        private void Register()
        {
            try
            {
                var result = licenseServiceWrap.call<Dictionary<string, object>>("register", "");
                // Both the flag and a non-empty license string are required; the (bool) cast
                // throws if the value is not a boolean, and the catch below turns that into
                // Registered = false.
                if (result == null || !result.ContainsKey("registered") || !(bool)result["registered"]
                    || !result.ContainsKey("license") || result["license"] == null || string.IsNullOrEmpty(result["license"]?.ToString()))
                {
                    Registered = false;
                    Logger.Default.WarnFormat("认证失败:{0}", result != null ? result.SerializeObject() : null);
                    return;
                }
                // Exceptions thrown by decryption inside checkLicense are caught by this method's
                // catch as well.
                checkLicense(result["license"]?.ToString());
            }
            catch (Exception ex)
            {
                Registered = false;
                Logger.Default.Error("认证失败", ex);
            }
        }

        /// <summary>
        /// 心跳
        /// </summary>
        private void Heartbeat()
        {
            try
            {
                var result = licenseServiceWrap.call<Dictionary<string, object>>("heartbeat", "");
                // Same acceptance rules as Register, keyed on the "heartbeat" flag; every
                // successful heartbeat re-validates the license, so one that has expired since
                // registration turns Registered false.
                if (result == null || !result.ContainsKey("heartbeat") || !(bool)result["heartbeat"]
                    || !result.ContainsKey("license") || result["license"] == null || string.IsNullOrEmpty(result["license"]?.ToString()))
                {
                    Registered = false;
                    Logger.Default.WarnFormat("心跳失败:{0}", result != null ? result.SerializeObject() : null);
                    return;
                }
                checkLicense(result["license"]?.ToString());
            }
            catch (Exception ex)
            {
                Registered = false;
                Logger.Default.Error("心跳失败", ex);
            }
        }

        /// <summary>
        /// 校验许可是否有效
        /// </summary>
        /// <param name="licenseEn"></param>
        private void checkLicense(string licenseEn)
        {
            // First layer: the service response is decrypted with publicKey and parsed as a
            // LicenseWrap, whose license field is still encrypted.
            LicenseWrap licenseWrap = RsaBase64Helper.DecryptByPublicKey(licenseEn, publicKey).DeserializeObject<LicenseWrap>();
            if (licenseWrap != null)
            {
                Registered = validLicense(licenseWrap);
            }
            else
            {
                Registered = false;
            }
        }

        /// <summary>
        /// 校验许可
        /// </summary>
        /// <param name="licenseWrap"></param>
        /// <returns>true:许可有效 false:许可失效</returns>
        private bool validLicense(LicenseWrap licenseWrap)
        {
            try
            {
                // Second layer: the inner field is decrypted with cns_license_publicKey into the
                // License JSON.
                String licenseStr = RsaBase64Helper.DecryptByPublicKey(licenseWrap.license, cns_license_publicKey);
                if (string.IsNullOrEmpty(licenseStr))
                {
                    return false;
                }
                var license = licenseStr.DeserializeObject<License>();
                // Integrity check: hash must equal the MD5 of License.ToString(). That string
                // covers serial number, version, the three times as ticks, company info and
                // applicationNoHash, but not hash itself; a null companyInfo makes ToString throw,
                // and the catch returns false.
                if (license == null || string.IsNullOrEmpty(license.hash) || !string.Equals(license.hash, UtilityHelper.GetMD5FromString(license.ToString())))
                {
                    return false;
                }
                // Ties the license to this product through the applicationNoHash from the
                // configuration read in start.
                if (!string.Equals(license.applicationNoHash, config.applicationNoHash))
                {
                    return false;
                }
                DateTime now = DateTime.Now;//现在时间
                // Local time is compared, and endTime counts through the end of its day: if
                // endTime is midnight at the start of a day, AddDays(1).AddSeconds(-1) gives
                // 23:59:59 of that same day, so the whole day stays valid.
                return now >= license.beginTime && now <= license.endTime.AddDays(1).AddSeconds(-1);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("校验许可发生异常", ex);
            }
            return false;
        }
    }
}
