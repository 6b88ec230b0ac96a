// Stand-in for the cloud update controller that the update agent (065) polls: a plain HTTPS server on
// 127.0.0.1 that answers the agent's calls from a data folder (updates.json and files/). It signs the
// schedule's package list and sends its own certificate as the schedule's public key certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Obrotro.UpdateServices.UpdateAgent.Model;

namespace UpdateServerStub
{
    /// <summary> updates.json: the machine id to hand out and the schedule to offer, if any. </summary>
    public class UpdateData
    {
        public Guid MachineId { get; set; }

        public UpgradeInfo Schedule { get; set; }
    }

    public class UpdateServer : IDisposable
    {
        public const string BasePath = "/obrotro/vdaupdateservice/api";

        private readonly string _dataFolder;
        private readonly X509Certificate2 _certificate;
        private readonly TcpListener _listener;
        private readonly HashSet<string> _finishedSchedules = new HashSet<string>();

        /// <summary> Every request received, as "METHOD path body". </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary> Every connection that failed, as its error (a refused certificate shows here). </summary>
        public List<string> Errors { get; } = new List<string>();

        public UpdateServer(string dataFolder, X509Certificate2 certificate, int port = 443)
        {
            _dataFolder = dataFolder;
            _certificate = certificate;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static X509Certificate2 LoadCertificate()
        {
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updateserver.pfx"), string.Empty, X509KeyStorageFlags.Exportable);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = new SslStream(client.GetStream());
                    stream.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    var head = ReadHead(stream);
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var requestLine = lines[0].Split(' ');
                    var length = lines.Skip(1).Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        read += stream.Read(body, read, length - read);
                    }
                    var path = requestLine[1].Split('?')[0];
                    var text = Encoding.UTF8.GetString(body);
                    lock (Requests)
                    {
                        Requests.Add(requestLine[0] + " " + path + " " + text);
                    }
                    Answer(requestLine[0], path, text, out int status, out byte[] content);
                    var response = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(response, 0, response.Length);
                    stream.Write(content, 0, content.Length);
                    stream.Flush();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("UpdateServer: " + ex.Message);
                    lock (Errors)
                    {
                        Errors.Add(ex.Message);
                    }
                }
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                head.Append((char)b);
            }
            return head.ToString().TrimEnd();
        }

        private void Answer(string method, string path, string body, out int status, out byte[] content)
        {
            status = 204;
            content = new byte[0];
            var data = JsonConvert.DeserializeObject<UpdateData>(File.ReadAllText(Path.Combine(_dataFolder, "updates.json")));
            var parts = path.StartsWith(BasePath, StringComparison.Ordinal) ? path.Substring(BasePath.Length).Trim('/').Split('/') : new string[0];

            if (method == "GET" && path.StartsWith("/files/", StringComparison.Ordinal))
            {
                var file = Path.Combine(_dataFolder, "files", Path.GetFileName(path));
                status = File.Exists(file) ? 200 : 404;
                content = status == 200 ? File.ReadAllBytes(file) : content;
            }
            else if (method == "GET" && parts.Length == 2 && parts[0] == "machines")
            {
                status = 200;
                content = Json(data.MachineId);
            }
            else if (method == "GET" && parts.Length == 3 && parts[2] == "schedules")
            {
                if (data.Schedule != null && !_finishedSchedules.Contains(data.Schedule.UpgradeId))
                {
                    status = 200;
                    content = Json(Sign(data.Schedule));
                }
            }
            else if (method == "PUT" && parts.Length == 5 && parts[4] == "state")
            {
                var state = JsonConvert.DeserializeObject<UpgradeStateInfo>(body);
                if (state.State != MachineScheduleState.UpgradeInProgress)
                {
                    _finishedSchedules.Add(parts[3]);
                }
            }
            else if (!(method == "POST" && (path.EndsWith("/componentVersions", StringComparison.Ordinal) || path.EndsWith("/logs", StringComparison.Ordinal)))
                     && !(method == "PUT" && path.EndsWith("/downloadTime", StringComparison.Ordinal)))
            {
                status = 404;
            }
        }

        /// <summary>
        /// Fills in what the controller computes: package hashes of the files it holds, the download
        /// link, its certificate, and the signature over the package list.
        /// </summary>
        private UpgradeInfo Sign(UpgradeInfo schedule)
        {
            if (string.IsNullOrEmpty(schedule.DownloadLink))
            {
                schedule.DownloadLink = "https://127.0.0.1" + (Port == 443 ? string.Empty : ":" + Port) + "/files";
            }
            foreach (var installer in schedule.VDAPackageInfo.Installers)
            {
                var file = Path.Combine(_dataFolder, "files", installer.DownloadPath ?? string.Empty);
                if (string.IsNullOrEmpty(installer.PackageHash) && File.Exists(file))
                {
                    using (var sha256 = SHA256.Create())
                    {
                        installer.PackageHash = BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(file))).Replace("-", string.Empty);
                    }
                }
            }
            schedule.PublicKeyCert = Convert.ToBase64String(_certificate.RawData);
            if (schedule.VDAPackageInfo.Signature == null)
            {
                var signed = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new SignaturelessPackageInfo(schedule.VDAPackageInfo)));
                using (var rsa = _certificate.GetRSAPrivateKey())
                {
                    schedule.VDAPackageInfo.Signature = Convert.ToBase64String(rsa.SignData(signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                }
            }
            return schedule;
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }
    }
}
