/* StationStandIn.cs
 * 
 * A stand-in for the service interface of the AMTRON charging station, not the device:
 * it answers the MHCP requests that Mhcp sends, on 127.0.0.1, and writes a received
 * update image to a file.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace AmtronUpdater.Stubs
{
    public class StationStandIn
    {
        #region ====================== Public ======================
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="userPin">The user PIN that the station accepts</param>
        /// <param name="installationPin">The installation PIN that the station accepts</param>
        /// <param name="installedVersion">The installed version reported in QSInfo (HCSW)</param>
        /// <param name="imageFile">The file that a finished update image is written to</param>
        public StationStandIn(string userPin, string installationPin, string installedVersion, string imageFile)
        {
            UserPin = userPin;
            InstallationPin = installationPin;
            InstalledVersion = installedVersion;
            ImageFile = imageFile;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the MHCP port.
        /// </summary>
        public void Start()
        {
            listener.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            listener.Start();

            Thread serverThread = new Thread(new ThreadStart(this.Serve));
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Stand-in entry-point: StationStandIn.exe userPin installationPin installedVersion imageFile
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: StationStandIn.exe <user PIN> <installation PIN> <installed version> <file for the received image>");
                return 1;
            }

            new StationStandIn(args[0], args[1], args[2], args[3]).Start();
            Console.WriteLine("Station stand-in listening on 127.0.0.1:" + HttpPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
        #endregion

        #region ====================== Private ======================

        #region --------------------------- Constants ---------------------------
        /// <summary>
        /// The port of Mhcp.HttpDefaultPort
        /// </summary>
        private const int HttpPort = 25000;
        #endregion

        #region --------------------------- Members ---------------------------
        private String UserPin { get; set; }
        private String InstallationPin { get; set; }
        private String InstalledVersion { get; set; }
        private String ImageFile { get; set; }

        private HttpListener listener = new HttpListener();
        private JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// The image received since the last InitSWUpdate
        /// </summary>
        private List<byte> image = new List<byte>();
        private int blocksSinceInit = 0;
        private bool validated = false;
        #endregion

        #region --------------------------- Methods ---------------------------
        /// <summary>
        /// Answers the requests one after the other until the listener is closed.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                HttpListenerRequest request = context.Request;
                String pin = request.QueryString["Pin"];
                String path = request.Url.AbsolutePath;
                String answer;
                HttpStatusCode status = HttpStatusCode.OK;
                Console.Write(request.HttpMethod + " " + path + " -> ");

                if (path == "/index.html")
                {
                    answer = "<html><body>AMTRON Service Interface (stand-in)</body></html>";
                }
                else if (!path.StartsWith("/MHCP/"))
                {
                    status = HttpStatusCode.NotFound;
                    answer = "";
                }
                else if (pin != UserPin && pin != InstallationPin)
                {
                    status = HttpStatusCode.Forbidden;
                    answer = "";
                }
                else
                {
                    answer = AnswerMhcp(path, request);
                    if (answer == null)
                    {
                        status = HttpStatusCode.NotFound;
                        answer = "";
                    }
                }

                Console.WriteLine((int)status + " " + answer);

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = path == "/index.html" ? "text/html" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers an MHCP request with an accepted PIN.
        /// </summary>
        /// <returns>The JSON answer, or null for an unknown request</returns>
        private String AnswerMhcp(string path, HttpListenerRequest request)
        {
            switch (path)
            {
                case "/MHCP/1.1/QSInfo":
                    return serializer.Serialize(new MhcpQsInfo { HCSW = InstalledVersion });

                case "/MHCP/1.0/InitSWUpdate":
                    image.Clear();
                    blocksSinceInit = 0;
                    validated = false;
                    return SwStatus(true);

                case "/MHCP/1.0/SendSWBlock":
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        MhcpSwBlock block = serializer.Deserialize<MhcpSwBlock>(reader.ReadToEnd());
                        image.AddRange(Convert.FromBase64String(block.Block));
                    }
                    blocksSinceInit += 1;
                    return "block " + blocksSinceInit + ", " + image.Count + " bytes";

                case "/MHCP/1.0/ValidateSWUpdate":
                    validated = blocksSinceInit > 0;
                    return SwStatus(validated);

                case "/MHCP/1.0/FinishSWUpdate":
                    if (validated)
                    {
                        File.WriteAllBytes(ImageFile, image.ToArray());
                        Console.Write(image.Count + " bytes written to " + ImageFile + ", ");
                    }
                    return SwStatus(validated);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a MhcpGetResponse answer.
        /// </summary>
        private String SwStatus(bool ok)
        {
            return serializer.Serialize(new MhcpGetResponse { SWStatus = ok ? "OK" : "NOK" });
        }
        #endregion

        #endregion
    }
}
