/*
 * Two WebClient helpers for the update server. Each logs any exception through Logger.Log and
 * reports success as a boolean instead of throwing.
 */
using System;
using System.IO;
using System.Net;

namespace ZwUpdateHost.Model {
    /// <summary>
    /// Transfers to and from the update server.
    /// </summary>
    public static class Download {
        public static bool SendUpdateInfo(string url, string data) {
            try {
                using(WebClient client = new WebClient()) {
                    // UploadString sends the text with the default POST method, and the response
                    // body is discarded.
                    client.UploadString(url, data);
                }
                return true;
            }
            catch(Exception ex) {
                Logger.Log("SendUpdateInfo " + ex.Message);
                return false;
            }
        }

        /// <summary>Downloads url to path, reporting the percentage done.</summary>
        public static bool DownloadFile(string url, string path, Action<int> progress) {
            try {
                // The target's folder is created first; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using(WebClient client = new WebClient())
                using(Stream source = client.OpenRead(url))
                using(FileStream target = File.Create(path)) {
                    // Content-Length is read only after OpenRead has received the headers. A
                    // missing or non-numeric value leaves length at 0.
                    long.TryParse(client.ResponseHeaders?["Content-Length"], out long length);
                    byte[] buffer = new byte[81920];
                    int read;
                    while((read = source.Read(buffer, 0, buffer.Length)) > 0) {
                        target.Write(buffer, 0, read);
                        if(length > 0) {
                            // Progress is the bytes written so far over the declared length,
                            // computed as long, e.g. 40960 of 163840 gives 25. With no length,
                            // only the final 100 is reported.
                            progress((int)(target.Length * 100 / length));
                        }
                    }
                }
                progress(100);
                return true;
            }
            catch(Exception ex) {
                Logger.Log("DownloadFile " + url + " " + ex.Message);
                return false;
            }
        }
    }
}
