/*
 * Launches the license client executable and talks to it through .NET remoting over an IPC
 * channel. connect stores the config and starts the process; a background thread waits two seconds
 * and then stores the remote proxy in the shared service field. call wraps a command and its
 * serialized data in a request and sends it through GetData. It turns the data of a code-200 reply
 * into T and returns null on every other path.
 */
using Welnolia.Tormetro.Core.Common;
using System;
using System.Windows.Forms;
namespace Welnolia.Tormetro.Core.License
{
    class LicenseServiceWrap
    {
        private const string HostName = "Tormetro.License.Client";
        private const string ServiceName = "ServiceManager.remoting";

        /// <summary>
        /// Null until the background thread started in startService gets a proxy whose probe
        /// succeeds; Connected reads only this field.
        /// </summary>
        private IDataObject service;
        private string config;
        public bool Connected => this.service != null;

        public void connect(string config)
        {
            this.config = config;

            startService();
        }

        public T call<T>(string command, object data) where T : class, new()
        {
            if (!Connected)
            {
                if (string.IsNullOrEmpty(config)) return null;

                // Reconnecting starts the client process again. Because service is assigned only
                // after a two-second delay on another thread, the check below can still see it
                // null, and then this call returns null.
                this.connect(this.config);
            }

            if (!Connected) return null;

            try
            {
                var request = new ServiceRemotingRequest
                {
                    command = command,
                    data = data != null ? data.SerializeObject() : null
                };

                // A null result from GetData leaves response null, which then fails the code check
                // below and is logged.
                var response = this.service.GetData(request.SerializeObject())?.ToString();
                var remoteResponse = response != null ? response.DeserializeObject<ServiceRemotingResponse>() : null;

                if (remoteResponse == null || remoteResponse.code != 200)
                {
                    Logger.Default.ErrorFormat("执行{0}错误:{1}", command, response);

                    return null;
                }

                // The reply's data is itself a serialized string, so T is deserialized from it in
                // a second step.
                return remoteResponse.data.DeserializeObject<T>();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("执行失败：" + command, ex);
            }

            return null;
        }

        private void startService()
        {
            try
            {
                string serviceFileName = System.IO.Path.Combine(System.IO.Path.Combine(PathHelper.Workspace, "LicenseService"), "Tormetro.License.Client.exe");

                if (!System.IO.File.Exists(serviceFileName))
                {
                    Logger.Default.ErrorFormat("找不到许可证客户端：{0}", serviceFileName);
                    return;
                }

                // The argument comes from YCTSettings, not from the config passed to connect;
                // config only decides whether call may reconnect.
                System.Diagnostics.Process.Start(serviceFileName, Entity.YCTSettings.Instance.LicenseServiceConfig.Trim().SerializeObject());

                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(2000);

                    this.service = getService();
                });

                thread.Start();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("启动服务失败", ex);
            }
        }

        private IDataObject getService()
        {
            try
            {
                // GetObject only builds a proxy. The GetDataPresent call below is what reaches the
                // remote side, and any failure there is caught and yields null.
                var service = (IDataObject)Activator.GetObject(typeof(IDataObject),
                    string.Format("Ipc://{0}/{1}", HostName, ServiceName));

                if (service.GetDataPresent(""))
                {
                    return service;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
