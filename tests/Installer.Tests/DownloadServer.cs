/*
 * Serves the download files at Globals.DashboardURL for the installer tests. The constructor
 * builds a zip in memory holding one Dashboard.exe entry with the text "dashboard", hashes either
 * the zip or a one-byte array, then starts the listener and a background thread that answers
 * requests until Dispose closes it. Gate and ZipRequested let a test hold the zip back and learn
 * when the installer asked for it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Dashboard.Services.Shared;

namespace Installer.Tests
{
    /// <summary>
    /// Serves a made-up Dashboard.zip (holding Dashboard.exe) and its checksum at Globals.DashboardURL.
    /// </summary>
    public sealed class DownloadServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _zip;
        private readonly string _checksum;

        // When set, the zip is only sent once the gate opens; ZipRequested tells that it was asked for.
        public ManualResetEventSlim Gate;
        public readonly ManualResetEventSlim ZipRequested = new ManualResetEventSlim();

        /// <summary>
        /// With rightChecksum false a single zero byte is hashed, so the served checksum does not
        /// match the zip.
        /// </summary>
        public DownloadServer(bool rightChecksum = true)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The archive is disposed before ToArray so its central directory is written;
                // ToArray still works on the closed MemoryStream.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(Globals.DashboardExe).Open()))
                {
                    writer.Write("dashboard");
                }
                _zip = stream.ToArray();
            }
            using (SHA256 sha = SHA256.Create())
            {
                // Uppercase hex with the dashes removed, 64 characters for SHA-256, e.g. "A1-B2"
                // becomes "A1B2".
                _checksum = BitConverter.ToString(sha.ComputeHash(rightChecksum ? _zip : new byte[1])).Replace("-", "");
            }

            // HttpListener prefixes must end in a slash, as the default DashboardURL does.
            _listener.Prefixes.Add(Globals.DashboardURL);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Handles one request at a time; GetContext throws once Dispose closes the listener, which
        /// ends the thread.
        /// </summary>
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string folder = "/" + Globals.AppUrl + Globals.InstallerDbVersion + "/";
                string path = context.Request.Url.AbsolutePath;
                byte[] body = new byte[0];
                if (path == folder + Globals.DashboardZip)
                {
                    ZipRequested.Set();
                    // Waits at most 30 seconds, then sends the zip either way; meanwhile no other
                    // request is answered.
                    Gate?.Wait(TimeSpan.FromSeconds(30));
                    body = _zip;
                }
                else if (path == folder + Globals.DashboardChecksum)
                {
                    body = System.Text.Encoding.ASCII.GetBytes(_checksum + "\n");
                }
                else if (path != "/")
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
