/* Mhcp.cs
 * 
 * AMTRON communication class based on simple (E-) MHCP HTTP get requests. 
 */

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Net.Cache;
using System.Threading;

namespace AmtronUpdater
{
    /// <summary>
    /// Talks to one AMTRON over plain HTTP on port 25000. The PIN travels in every query string
    /// except the reachability probe. Error messages pass URLs through GetDisplayUrl, so the PIN is
    /// not shown.
    /// </summary>
    public class Mhcp
    {

        private String AmtronIpAddress { get; set; } = "";

        private String AmtronPin { get; set; } = "";

        

       

        

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="amtronIpAddress">The IP address of the target Amtron Charging Station</param>
        /// <param name="amtronPin">The user or installation pin</param>
        public Mhcp(string amtronIpAddress, string amtronPin)
        {
            AmtronIpAddress = amtronIpAddress;
            AmtronPin = amtronPin;
        }



        
        /// <summary>
        /// Sends an update block, base64 encoded.
        /// </summary>
        /// <param name="blockText">The update payload of the current block embedded as Base64</param>
        public void SendSwBlock(string blockText)
        {
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, SendBlockUrl);
            MhcpSwBlock requestObject = new MhcpSwBlock();

            requestObject.Block = blockText;

            // The body is {"Block":"..."}, with the key taken from the MhcpSwBlock property name.
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            SendMhcpPostRequest(fullUrl, serializer.Serialize(requestObject));
        }

        /// <summary>
        /// Tries to get the start page of the Amtron Service Interface.
        /// If this works Amtron is reachable.
        /// </summary>
        /// <returns>True if the service interface is accessible</returns>
        public bool IsAmtronReachable()
        {
            try
            {
                // Fetches index.html without a PIN. Any exception, including a non-2xx status or
                // the 8-second timeout, counts as unreachable.
                SendMhcpGetRequest("http://" + AmtronIpAddress + ":" + HttpDefaultPort + IndexHtmlUrl);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }






        /// <summary>
        /// Returns the installed Version Number of the Amtron Charging Software.
        /// </summary>
        /// <returns>The installed Version Number of the Amtron Charging Software</returns>
        public String GetInstalledVersion()
        {
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, QsInfoUrl);
            String resultString = SendMhcpGetRequest(fullUrl);

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            MhcpQsInfo qsInfoObject = serializer.Deserialize<MhcpQsInfo>(resultString);

            return qsInfoObject.HCSW;
        }

        /// <summary>
        /// Sends the Update SW Init Request.
        /// Will be used to check the correct PIN and the prerequisites before starting an update.
        /// </summary>
        public void SendInitRequest()
        {
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, InitUrl);

            String resultString = SendMhcpGetRequest(fullUrl);

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            MhcpGetResponse responseObject = serializer.Deserialize<MhcpGetResponse>(resultString);

            // Anything but an exact "OK" aborts, including a missing field; the message leaves out
            // the PIN.
            if (responseObject.SWStatus != "OK") throw new Exception("SW Status NOK: " + GetDisplayUrl(fullUrl));
        }

        /// <summary>
        /// Sends the Validate Request - must be called after all update blocks have been transfered to the Amtron
        /// </summary>
        public void SendValidateRequest()
        {
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, ValidateUrl);

            String resultString = SendMhcpGetRequest(fullUrl);

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            MhcpGetResponse responseObject = serializer.Deserialize<MhcpGetResponse>(resultString);

            // Same rule as init: only an exact "OK" lets finish follow.
            if (responseObject.SWStatus != "OK") throw new Exception("SW Status NOK: " + GetDisplayUrl(fullUrl));
        }

        /// <summary>
        /// Sends the final reboot request, must be called after all blocks have been transferred and the validation succeeded.
        /// </summary>
        public void SendFinishRequest()
        {
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, FinishUrl);

            String resultString = SendMhcpGetRequest(fullUrl);

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            MhcpGetResponse responseObject = serializer.Deserialize<MhcpGetResponse>(resultString);

            if (responseObject.SWStatus != "OK") throw new Exception("SW Status NOK: " + GetDisplayUrl(fullUrl));
        }

        /// <summary>
        /// Checks the PIN. Uses the QSInfo request as this one is always accepted, independently on the PIN.
        /// </summary>
        /// <returns>True if the PIN was clearly wrong.</returns>
        public bool IsPinDefinitivelyWrong()
        {
            // Only a 403 response, whether returned or thrown, counts as wrong. Every other
            // failure throws instead of returning false.
            String fullUrl = GetFullUrl(AmtronIpAddress, AmtronPin, QsInfoUrl);

            return IsPinInvalid(fullUrl);
        }

        #region ====================== Private ======================

        #region --------------------------- Constants ---------------------------
        private const int HttpDefaultPort = 25000;
        private static string IndexHtmlUrl { get; } = "/index.html";
        private static string QsInfoUrl { get; } = "/MHCP/1.1/QSInfo";
        /// <summary>
        /// SendMhcpGetRequest matches this path by substring to choose the one-minute timeout, so
        /// no other path may contain it.
        /// </summary>
        private static string InitUrl { get; } = "/MHCP/1.0/InitSWUpdate";
        private static string SendBlockUrl { get; } = "/MHCP/1.0/SendSWBlock";
        private static string ValidateUrl { get; } = "/MHCP/1.0/ValidateSWUpdate";
        private static string FinishUrl { get; } = "/MHCP/1.0/FinishSWUpdate";
        #endregion

        #region --------------------------- Methods ---------------------------

        
        /// <summary>
        /// Checks the PIN. Uses the QSInfo request as this one is always accepted, independently on the PIN.
        /// </summary>
        /// <param name="url">The full url with the pin and date in it.</param>
        /// <returns>True if the AMTRON answered with Forbidden.</returns>
        private bool IsPinInvalid(string url)
        {
            bool isPinInvalid = false;

            try
            {
                var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(url);
                httpRequest.CachePolicy = noCachePolicy;
                httpRequest.Accept = "application/json";

                // 8000 ms. ReadWriteTimeout matches it, so stream reads are bounded the same way.
                httpRequest.Timeout = (int)Math.Ceiling(new TimeSpan(0, 0, 8).TotalMilliseconds);
                httpRequest.ReadWriteTimeout = httpRequest.Timeout;

                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                // Covers a 403 returned without an exception. GetResponse normally throws for 4xx,
                // so such a 403 usually arrives in the filter below.
                isPinInvalid = httpResponse.StatusCode == HttpStatusCode.Forbidden;
                httpResponse.Close();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
            {
                isPinInvalid = true;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the query stripped from the URL.
                throw new Exception("Could not send MHCP GET request to: " + GetDisplayUrl(url), ex);
            }

            return isPinInvalid;
        }

        /// <summary>
        /// Sends an MHCP GET request to the amtron at the given IP address (here directly integrated in the URL).
        /// </summary>
        /// <param name="url">The REST URI incl. parameters</param>
        /// <returns>The result as a string</returns>
        private String SendMhcpGetRequest(string url)
        {
            String responseString = "";

            try
            {
                var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.CachePolicy = noCachePolicy;
                httpRequest.Accept = "application/json";

                // InitSWUpdate gets one minute; every other GET gets 8 seconds.
                if (url.Contains(InitUrl))
                {
                    httpRequest.Timeout = (int)Math.Ceiling(new TimeSpan(0, 1, 0).TotalMilliseconds);
                }
                else
                {
                    httpRequest.Timeout = (int)Math.Ceiling(new TimeSpan(0, 0, 8).TotalMilliseconds); // This is the default timeout
                }

                httpRequest.ReadWriteTimeout = httpRequest.Timeout;

                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                // A non-2xx status reaches this point only if GetResponse did not throw. The
                // exception below is then wrapped again by the catch, so callers see two messages.
                if (httpResponse.StatusCode >= HttpStatusCode.OK && httpResponse.StatusCode <= (HttpStatusCode)299)
                {
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                        responseString = reader.ReadToEnd();
                    }
                }
                else
                {
                    throw new Exception("No success status received from: " + GetDisplayUrl(url));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not send MHCP GET request to: " + GetDisplayUrl(url), ex);
            }

            return responseString;
        }



        /// <summary>
        /// Sends an MHCP POST request to the amtron at the given IP address.
        /// </summary>
        /// <param name="url">The MHCP URI including parameters</param>
        /// <param name="payload">The data to be transmitted inside the HTTP POST body.</param>
        private void SendMhcpPostRequest(string url, string payload)
        {
            try
            {
                var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.CachePolicy = noCachePolicy;
                // ContentLength counts characters. The JSON holds only Base64 text and an ASCII
                // key, so this equals the UTF-8 byte count written below.
                httpRequest.ContentLength = payload.Length;
                httpRequest.ContentType = "application/json";
                httpRequest.Method = "POST";
                // The 5-second POST timeout is shorter than the GETs; RunUpdate retries a block
                // when it expires.
                httpRequest.Timeout = (int) Math.Ceiling(new TimeSpan(0, 0, 5).TotalMilliseconds);
                

                using (var stream = httpRequest.GetRequestStream())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(payload);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }


                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                using (var stream = httpResponse.GetResponseStream())
                {
                    var resultStream = new StreamReader(stream, Encoding.UTF8);
                }

                // A non-2xx status throws inside the try. It is therefore rewrapped as a plain
                // Exception and not retried.
                if ((int)(httpResponse.StatusCode) < 200 || (int)httpResponse.StatusCode > 299)
                {
                    Console.WriteLine();
                    Console.WriteLine("No success status received.");
                    throw new Exception("No success status received when posting to: " + GetDisplayUrl(url));
                }
            }
            catch (Exception ex)
            {
                // Only a WebException with Timeout status becomes TimeoutException, the one type
                // RunUpdate retries.
                if (ex.GetType() == typeof(WebException) && ((WebException)ex).Status == WebExceptionStatus.Timeout)
                {
                    throw new TimeoutException("Timeout while sending MHCP POST request to: " + GetDisplayUrl(url), ex);
                }
                else
                {
                    throw new Exception("Could not send MHCP POST request to: " + GetDisplayUrl(url), ex);
                }
            }
        }

        /// <summary>
        /// Builds the full url incl. credentials for the given Amtron
        /// </summary>
        /// <param name="amtronIpAddress">The IP address of the Amtron to post to</param>
        /// <param name="amtronPin">The user or install pin</param>
        /// <param name="relativeUrl">The URL segment</param>
        /// <returns>The full URL with the PIN and a random date number</returns>
        private static String GetFullUrl(string amtronIpAddress, string amtronPin, string relativeUrl)
        {
            // Four random bytes give a value from 0 to 4294967295. D8 pads to at least eight
            // digits, e.g. 12345 becomes 00012345; larger values keep up to ten. Each call draws a
            // fresh value.
            byte[] buf = new Byte[4];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(buf);

            string formatedDateNumber = BitConverter.ToUInt32(buf, 0).ToString("D8");

            // Accepts paths with or without a leading slash.
            relativeUrl = relativeUrl.StartsWith("/") ? relativeUrl : ("/" + relativeUrl);

            // The PIN is inserted unescaped; MainForm passes only digits.
            String fullUrl = "http://" + amtronIpAddress + ":" + HttpDefaultPort + relativeUrl + "?Pin=" + amtronPin + "&Date=" + formatedDateNumber;

            return fullUrl;
        }

        /// <summary>
        /// Returns the given URL without its query part, for use in messages.
        /// </summary>
        /// <param name="url">The full URL</param>
        /// <returns>The URL without query parameters</returns>
        private static String GetDisplayUrl(string url)
        {
            // Cuts at the first '?', dropping Pin and Date from messages. A URL without a query is
            // returned unchanged.
            int queryStart = url.IndexOf('?');
            return queryStart < 0 ? url : url.Substring(0, queryStart);
        }


        #endregion

        #endregion
    }


    #region ====================== Data Contracts ======================

    /// <summary>
    /// JavaScriptSerializer maps JSON keys onto these property names; SWStatus stays null when the
    /// key is absent.
    /// </summary>
    public class MhcpGetResponse
    {
        public string SWStatus { get; set; }
    }

    /// <summary>
    /// GetInstalledVersion reads only HCSW from this shape.
    /// </summary>
    public class MhcpQsInfo
    {
        public double HMTI { get; set; }
        public double HMTE { get; set; }
        public double HCES { get; set; }
        public double AMPH { get; set; }
        public double AMFC { get; set; }
        public double AMSN { get; set; }
        public bool AMES { get; set; }
        public bool AMFI { get; set; }
        public bool AMPS { get; set; }
        public double HCME { get; set; }
        public String HMHW { get; set; } = "";
        public String HMSW { get; set; } = "";
        public String HMTP { get; set; } = "";
        public String HMIO { get; set; } = "";
        public String HMES { get; set; } = "";
        public String RFVS { get; set; } = "";
        public String WFVS { get; set; } = "";
        public String HCHW { get; set; } = "";
        public String HCSW { get; set; } = "";
        public String HCIO { get; set; } = "";
        public String HCCP { get; set; } = "";
        public String AMOM { get; set; } = "";
        public String AMST { get; set; } = "";
        public String AMCT { get; set; } = "";
        public String AMIN { get; set; } = "";
        public String HCMC { get; set; } = "";
    }

    public class MhcpSwBlock
    {
        public String Block { get; set; } = "";
    }

    #endregion
}
