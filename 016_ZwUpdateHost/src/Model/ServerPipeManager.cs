using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// The update program's named pipe "ZwUpdHost_&lt;year or plug-in&gt;": a client (the CAD program) that
    /// connects learns that an update program runs for it and in which mode.
    /// </summary>
    public class ServerPipeManager {
        private static ServerPipeManager instance;

        public static ServerPipeManager Instance => instance ?? (instance = new ServerPipeManager());

        private ServerPipeManager() {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve() {
            LocalConfig local = LocalConfig.Instance;
            string pipeName = "ZwUpdHost_" + (string.IsNullOrEmpty(local.PlugIn) ? local.Year : local.PlugIn);
            try {
                while(true) {
                    using(NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.Out))
                    using(StreamWriter writer = new StreamWriter(pipe)) {
                        pipe.WaitForConnection();
                        writer.WriteLine(local.Mode);
                    }
                }
            }
            catch(Exception ex) {
                Logger.Log("ServerPipeManager " + ex.Message);
            }
        }
    }
}
