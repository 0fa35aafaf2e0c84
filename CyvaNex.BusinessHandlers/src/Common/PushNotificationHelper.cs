/*
 * Sends push notifications to Android devices through an HTTP JSON endpoint and to iOS devices
 * through a raw TLS socket using Apple's binary notification frame. The Android path serializes
 * the caller's key-value list into a JSON string and posts it under a data object with the
 * notification id and code. The iOS paths turn the same list into a dictionary, build the aps JSON
 * text by hand for each notification code, and write it as a length-prefixed binary frame. Shared
 * helpers produce big-endian integers, raw bytes from hex device tokens, and JSON-escaped text for
 * those frames. Endpoints, keys, ports and the client certificate file come from appSettings, and
 * each send writes a log block through LoggerWritter.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Web.Script.Serialization;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;

using CyvaNex.BusinessHandlers.Entities;
using Dormenia.Common;

namespace CyvaNex.BusinessHandlers.Common
{
    /// <summary>
    /// Holds no fields, so the static senders share no state and can be called in any order; only
    /// the two checking senders are instance methods.
    /// </summary>
    public class PushNotificationHelper
    {
        /// <summary>
        /// Posts one data message for an Android device and returns the raw response body, or an
        /// empty string if anything throws. The list in jsonObjectPN is serialized first, and that
        /// JSON text is then placed as a string value in data.Description. The receiver therefore
        /// gets it encoded twice, as an escaped string rather than a nested object.
        /// </summary>
        public static string AndroidPushNotification(string deviceId, List<KeyValuePair<string, object>> jsonObjectPN, int NotificationCode, int NotificationId = 0)
        {
            string resultMessage = string.Empty;
            string iosResult = string.Empty;

            // The log block collects each step and is written once at the end, whether or not the
            // send succeeded.
            StringBuilder sb = new StringBuilder();
            sb = new StringBuilder();
            sb.AppendLine("------------------------------------");
            sb.AppendLine("Android Push Notification send method start");

            PushNotificationModel modelPushNotification = new PushNotificationModel();

            try
            {
                // Both settings are read on every call; a missing AndroidServerURL makes
                // WebRequest.Create throw, which ends in the catch with an empty result.
                string serverKey = ConfigurationManager.AppSettings["AndroidServerKey"];
                string serverURL = ConfigurationManager.AppSettings["AndroidServerURL"];
                WebRequest request = WebRequest.Create(serverURL);
                request.Method = @"post";
                request.ContentType = "application/json";

                string jsonObj = new JavaScriptSerializer().Serialize(jsonObjectPN);

                // The key is logged only as a mask or as empty, which shows whether it was
                // configured without writing it out.
                sb.AppendLine("Server Key:" + (string.IsNullOrEmpty(serverKey) ? string.Empty : "****"));
                sb.AppendLine("Device Id:" + deviceId);
                sb.AppendLine("NotiactionCode:" + NotificationCode);
                sb.AppendLine("Description:" + jsonObj);

                // The anonymous type supplies the JSON property names directly: to, and a data
                // object holding NotificationId, NotificationCode and Description.
                var payload = new
                {
                    to = deviceId,
                    data = new
                    {
                        NotificationId = NotificationId,
                        NotificationCode = NotificationCode,
                        Description = jsonObj,
                    },
                };

                var serializer = new JavaScriptSerializer();
                var json = serializer.Serialize(payload);

                modelPushNotification.pushNotificationMsgCode = "NotificationCode: " + NotificationCode + ", Description: " + jsonObj;

                Byte[] byteArray = Encoding.UTF8.GetBytes(json);
                // The body length has to be set before GetRequestStream is called below, so it is
                // taken from the final UTF-8 byte array.
                request.Headers.Add(string.Format("Authorization: key={0}", serverKey));
                request.ContentLength = byteArray.Length;

                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);

                    // The response is read while the request stream is still inside its using
                    // block, and the whole body text becomes the return value.
                    using (WebResponse tResponse = request.GetResponse())
                    {
                        using (Stream dataStreamResponse = tResponse.GetResponseStream())
                        {
                            using (StreamReader tReader = new StreamReader(dataStreamResponse))
                            {
                                String responseFromFirebaseServer = tReader.ReadToEnd();
                                resultMessage = responseFromFirebaseServer;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string jsonResult = ex.Message;
                
                // Any failure, including an error status that GetResponse raises as a
                // WebException, logs the full exception and leaves resultMessage empty.
                LoggerWritter.WriteLine(ex.ToString(), false);                
                // A WebException can carry the error response; disposing it releases the
                // connection behind it.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
            }

            sb.AppendLine("Result:" + resultMessage);
            sb.AppendLine("------------------------------------");

            LoggerWritter.WriteLineForWinService(sb.ToString(), true);

            // Callers can tell a failure only from an empty string, because no status code or
            // response field is parsed.
            return resultMessage;
        }

        /// <summary>
        ///   Sends Push Notification for IOS
        /// </summary>
        /// <example>
        ///   <code>
        /// PushNotificationHelper.IosPushNotification(<paramref name="deviceId"/>, <paramref name="jsonObjectPN"/>, <paramref name="NotificationCode"/>, <paramref name="NotificationId"/>);
        ///   </code>
        /// </example>
        /// <param name="deviceId"> Receiver's deviceId</param>
        /// <param name="jsonObjectPN"> Message body in key value pair</param>
        /// <param name="NotificationCode"> Notification code</param>
        /// <param name="NotificationId"> Notification's id</param>
        /// <returns>
        ///   A JSON success indicator
        /// </returns>
        public static string IosPushNotification(string deviceId, List<KeyValuePair<string, object>> jsonObjectPN, int NotificationCode, int NotificationId = 0)
        {
            LoggerWritter.WriteLineForWinService("Ios Push Notification send method start", false);

            StringBuilder sb = new StringBuilder();
            sb = new StringBuilder();
            sb.AppendLine("------------------------------------");
            sb.AppendLine("Ios Push Notification send method start");
            sb.AppendLine("deviceId:" + deviceId);
            sb.AppendLine("NotificationCode:" + NotificationCode);
            sb.AppendLine("NotificationId:" + NotificationId);

            string result = string.Empty;

            try
            {
                // The port setting is parsed with Convert.ToInt16, so it must lie between -32768
                // and 32767. A missing setting gives 0, and a larger value throws
                // OverflowException, which the general catch turns into the failure result.
                Int32 port = Convert.ToInt16(ConfigurationManager.AppSettings["IOSPort"]);

                string deviceToken = deviceId;

                string hostName = ConfigurationManager.AppSettings["IOShostName"];
                string fileName = ConfigurationManager.AppSettings["IOSfileName"];

                FileInfo f = new FileInfo(fileName);

                // The certificate file is looked up in the entry assembly's directory rather than
                // the working directory, with the file name setting appended to that path.
                var exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var certificateFullPath = Path.Combine(exePath + "\\", fileName);

                // The loaded certificate is offered as the client certificate during the TLS
                // handshake below.
                var certificate = new X509Certificate2(File.ReadAllBytes(certificateFullPath), "");
                X509Certificate2Collection certificatesCollection = new X509Certificate2Collection(certificate);

                PushNotificationModel modelPushNotification = new PushNotificationModel();

                // A new TCP connection is opened for each notification. Server certificate checks
                // go through ValidateServerCertificate, and any policy error makes the handshake
                // throw AuthenticationException.
                TcpClient client = new TcpClient(hostName, port);
                SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

                // The handshake may negotiate any of the flagged protocols, and the final false
                // turns off certificate revocation checking.
                stream.AuthenticateAsClient(hostName, certificatesCollection, SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default, false);

                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memoryStream);
                // Command byte 2 opens the frame. The 4-byte frame length can only follow once the
                // aps text is known, so everything goes into a memory buffer first and is sent in
                // a single write.
                writer.Write((byte)2);

                // ----------**************** Prepare Message Payload it is JSON format as documented for APNS
                IDictionary<string, object> jsonPN = null;
                // A null list leaves jsonPN null, so every later lookup throws. Only codes whose
                // branches never read jsonPN, such as 206, 209 or an unknown code, can still
                // succeed with a null list.
                if (jsonObjectPN != null)
                    jsonPN = jsonObjectPN.ToDictionary(pair => pair.Key, pair => pair.Value);

                var serializerPN = new JavaScriptSerializer();
                string serializedPN = serializerPN.Serialize(jsonPN);

                // aps is the full JSON text sent to the device. payload becomes the Dsc value
                // inside data and defaults to the JSON empty-string literal for codes that build
                // no payload.
                string aps = "";
                string payload = "\"\"";
                string ioOp = "";
                // Operation maps o or c, in any case, to 0 or 1 for the Op field of code 204. A
                // missing key, a null value, a null dictionary or any other value leaves ioOp
                // empty, because the exception is swallowed.
                try
                {
                    if (jsonPN["Operation"].ToString().ToLower() == "o")
                    {
                        ioOp = "0";
                    }
                    else if (jsonPN["Operation"].ToString().ToLower() == "c")
                    {
                        ioOp = "1";
                    }
                }
                catch { }
                // Only codes 204, 234 and 224 carry a Dsc object. Each reads fixed keys; a missing
                // key or a null value throws, and the outer catch turns that into the failure
                // result. Values pass through JsonText so quotes and backslashes stay valid JSON.
                if (NotificationCode == 204)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"Site\":\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"Ast\":\"" + JsonText(jsonPN["AssetName"].ToString()) + "\",\"Lck\":\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"Op\":\"" + ioOp.ToString() + "\",\"UId\":\"" + JsonText(jsonPN["UserId"].ToString()) + "\"}";
                }
                else if (NotificationCode == 234)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"Site\":\"" + JsonText(jsonPN["Site1"].ToString()) + "\",\"Ast\":\"" + JsonText(jsonPN["Ast1"].ToString()) + "\",\"Site2\":\"" + JsonText(jsonPN["Site2"].ToString()) + "\",\"Ast2\":\"" + JsonText(jsonPN["Ast2"].ToString()) + "\",\"Lck\":\"" + JsonText(jsonPN["Lck"].ToString()) + "\"}";
                }
                else if (NotificationCode == 224)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"KeyNo\":\"" + JsonText(jsonPN["KeyNo"].ToString()) + "\"}";
                }

                // For example, NotificationId 7 with code 206 gives {"Id":7,"Code":206,"Dsc":""}.
                string data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + ",\"Dsc\":" + payload + "}";
                // The default alert marks a silent background update. Branches that show text
                // replace it, and the final else keeps it.
                string alert = "{\"content-available\":1}";

                // The branches produce three shapes: aps plus data for most codes, aps only for
                // 215, 211, 250 and 260, and aps plus a data object cut down to Id and Code for
                // 212, 213, 214 and unknown codes. The loc-key and title-loc-key values name
                // localized strings on the device, and loc-args fill their placeholders in order.
                if (NotificationCode == 204)
                {
                    // Unlike 206 and 209, code 204's alert has no content-available flag; it shows
                    // a titled alert with the user as the only argument.
                    alert = "{\"alert\":{\"title-loc-key\":\"AccessAuth_title\",\"loc-key\":\"AccessAuth_body\",\"loc-args\": [\"" + JsonText(jsonPN["User"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 206)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"AuthDenied_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 209)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"AuthAccepted_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 234)
                {
                    alert = "{\"alert\":{\"title-loc-key\":\"swapLockAuth_title\",\"loc-key\":\"AccessAuth_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 236)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"AuthDenied_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 239)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"AuthAccepted_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 215)
                {
                    // The message depends on which asset values are non-empty. Both non-empty
                    // gives the three-argument site-and-asset message, and only RemovedAsset gives
                    // the removal message. Every other case, including both empty, uses the
                    // granted message with SiteId and AddedAsset.
                    if (jsonPN["RemovedAsset"].ToString() != "" && jsonPN["AddedAsset"].ToString() != "")
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessrightModified_title\",\"loc-key\":\"AccessGrantedSiteAsset_body\",\"loc-args\":[\"" + JsonText(jsonPN["SiteId"]) + "\",\"" + JsonText(jsonPN["AddedAsset"]) + "\",\"" + JsonText(jsonPN["RemovedAsset"]) + "\"]}}";
                    }
                    else if (jsonPN["RemovedAsset"].ToString() != "")
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessrightModified_title\",\"loc-key\":\"AccessRemovedSite_body\",\"loc-args\":[\"" + JsonText(jsonPN["SiteId"]) + "\",\"" + JsonText(jsonPN["RemovedAsset"]) + "\"]}}";
                    }
                    else
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessrightModified_title\",\"loc-key\":\"AccessGrantedSite_body\",\"loc-args\":[\"" + JsonText(jsonPN["SiteId"]) + "\",\"" + JsonText(jsonPN["AddedAsset"]) + "\"]}}";
                    }
                    // Code 215 sends no data object, so the app gets no Id or Code with it.
                    aps = "{\"aps\":" + alert + "}";
                }
                else if (NotificationCode == 211)
                {
                    // Operation is compared raw here, not through ioOp: 0 picks the opened text, 1
                    // closed and 2 check-in. Any other value, including o or c, picks
                    // AccessNotificationCheckout_body.
                    string action = jsonPN["Operation"].ToString();
                    if (action == "0")
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessNotification_title\",\"loc-key\" : \"AccessNotificationOpened_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"].ToString()) + "\",\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"" + JsonText(jsonPN["AssetName"].ToString()) + "\"],\"title-loc-args\":[\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    }
                    else if (action == "1")
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessNotification_title\",\"loc-key\" : \"AccessNotificationClosed_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"].ToString()) + "\",\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"" + JsonText(jsonPN["AssetName"].ToString()) + "\"],\"title-loc-args\":[\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    }
                    else if (action == "2")
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessNotification_title\",\"loc-key\" : \"AccessNotificationCheckin_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"].ToString()) + "\",\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"" + JsonText(jsonPN["AssetName"].ToString()) + "\"],\"title-loc-args\":[\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    }
                    else
                    {
                        alert = "{\"alert\":{\"title-loc-key\":\"AccessNotification_title\",\"loc-key\" : \"AccessNotificationCheckout_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"].ToString()) + "\",\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"" + JsonText(jsonPN["AssetName"].ToString()) + "\"],\"title-loc-args\":[\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    }
                    aps = "{\"aps\":" + alert + "}";
                }
                else if (NotificationCode == 250 || NotificationCode == 260)
                {
                    string panicAlert = "\"Panic Access " + jsonPN["User"].ToString() + " raised panic alert at " + jsonPN["SiteId"].ToString() + "\"";
                    string sound = "\"panic_alarm.caf\"";

                    // Codes 250 and 260 build the same alert with User and SiteId as arguments,
                    // add a named sound file for the device to play, and send no data.
                    aps = "{\"aps\":{\"alert\":{\"loc-key\":\"PanicAccess_body\",\"loc-args\":[\"" + JsonText(jsonPN["User"].ToString()) + "\",\"" + JsonText(jsonPN["SiteId"].ToString()) + "\"]},\"sound\":" + sound + "}}";
                }
                else if (NotificationCode == 212)
                {
                    // Ticket codes drop Dsc and send only Id and Code; TicketId fills the body
                    // argument and DateTime the title argument.
                    data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + "}";
                    alert = "{\"alert\":{\"title-loc-key\":\"TicketAssigned_title\",\"loc-key\":\"TicketAssigned_body\",\"loc-args\": [\"" + JsonText(jsonPN["TicketId"]) + "\"],\"title-loc-args\": [\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 213)
                {
                    data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + "}";
                    alert = "{\"alert\":{\"title-loc-key\":\"TicketReopened_title\",\"loc-key\":\"TicketReopened_body\",\"loc-args\": [\"" + JsonText(jsonPN["TicketId"]) + "\"],\"title-loc-args\": [\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 214)
                {
                    data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + "}";
                    alert = "{\"alert\":{\"title-loc-key\":\"TicketClosed_title\",\"loc-key\":\"TicketClosed_body\",\"loc-args\": [\"" + JsonText(jsonPN["TicketId"]) + "\"],\"title-loc-args\": [\"" + JsonText(jsonPN["DateTime"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 224)
                {
                    // Code 224 uses KeyNo as the body argument and User followed by KeyNo as the
                    // title arguments.
                    alert = "{\"alert\":{\"title-loc-key\":\"UnblockCode_title\",\"loc-key\":\"unblockCode_body\",\"loc-args\": [\"" + JsonText(jsonPN["KeyNo"]) + "\"],\"title-loc-args\": [\"" + JsonText(jsonPN["User"]) + "\",\"" + JsonText(jsonPN["KeyNo"]) + "\"]}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 226)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"UnblockDeclined_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 229)
                {
                    alert = "{\"content-available\":1,\"alert\":{\"loc-key\":\"UnblockAccept_body\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else if (NotificationCode == 200)
                {
                    // Convert.ToString turns a null Title or Message into empty text instead of
                    // throwing, but a missing key still throws.
                    string title = Convert.ToString(jsonPN["Title"]);
                    string body = Convert.ToString(jsonPN["Message"]);
                    alert = "{\"alert\":{\"title\":\"" + JsonText(title) + "\",\"body\":\"" + JsonText(body) + "\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }
                else
                {
                    // Unknown codes stay silent: alert keeps only content-available, and data is
                    // rebuilt without Dsc.
                    data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + "}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }

                // The 38 bytes are the token item header (id 1 plus a 2-byte length), a 32-byte
                // token and the payload item header (id 2 plus a 2-byte length). The sum is right
                // only for a 64-hex-character device token. For example, an aps of 120 UTF-8 bytes
                // gives a frame length of 158.
                byte[] apsBytes = Encoding.UTF8.GetBytes(aps);
                int frameLength = 38 + apsBytes.Length;

                // writeIntBytesAsBigEndian writes the most significant byte first, so a frame
                // length of 158 goes out as 00 00 00 9E.
                writeIntBytesAsBigEndian(writer, frameLength, 4);

                //Device Token

                writer.Write((byte)1);

                // The hex token becomes raw bytes at two characters per byte, so a 64-character
                // token gives 32 bytes. An odd-length token or a non-hex character throws, and the
                // send fails.
                byte[] deviceToken1 = HexStringToByteArray(deviceToken.ToUpper());

                // The token item's 2-byte length prefix comes from the actual byte count of the
                // converted token.
                writeIntBytesAsBigEndian(writer, deviceToken1.Length, 2);

                writer.Write(deviceToken1);

                // Payload(JSON)

                sb.AppendLine("aps: " + aps);
                // aps.Length counts UTF-16 characters, so for non-ASCII text it can be smaller
                // than the byte count written into the frame.
                sb.AppendLine("aps length: " + aps.Length);

                writer.Write((byte)2);

                // The payload item length takes 2 bytes, and writeIntBytesAsBigEndian keeps only
                // the low 16 bits of the value.
                writeIntBytesAsBigEndian(writer, apsBytes.Length, 2);

                // The UTF-8 bytes are written whole, so the byte count equals the apsBytes.Length
                // written in the length prefix just above.
                writer.Write(apsBytes, 0, apsBytes.Length);

                writer.Flush();

                // ToArray copies the whole buffer, starting with the command byte that was written
                // before the payload was built.
                byte[] array = memoryStream.ToArray();

                // The frame goes out in one write and nothing is read back from the socket. The
                // success result therefore means only that the bytes were written without an
                // exception.
                stream.Write(array);
                stream.Flush();

                client.Close();
            }
            catch (AuthenticationException e)
            {
                LoggerWritter.WriteLineForWinService(e.Message, false);
                // Handshake failures, including a rejected server certificate, end here with the
                // failure JSON.
                result = "{\"success\":0}";
            }
            catch (Exception e)
            {
                // Any other error, such as a missing key, a bad token, a missing certificate file
                // or a failed connection, gives the same failure JSON.
                LoggerWritter.WriteLineForWinService(e.Message, false);
                result = "{\"success\":0}";
            }

            sb.AppendLine("------------------------------------");

            LoggerWritter.WriteLineForWinService(sb.ToString(), true);

            LoggerWritter.WriteLineForWinService("Ios Push Notification send method end", false);

            // Success is returned only when no exception was caught above.
            return string.IsNullOrEmpty(result) ? "{\"success\":1}" : result;
        }

        /// <summary>
        /// Uses the same connection and frame layout as IosPushNotification but with far fewer
        /// alerts. Code 204 gets a fixed title with the user, 200 a fixed title with Message, and
        /// every other code a silent push. Returns {"success":1} when nothing throws and
        /// {"success":0} otherwise.
        /// </summary>
        public static string IosPushNotificationNew(string deviceId, List<KeyValuePair<string, object>> jsonObjectPN, int NotificationCode, int NotificationId = 0)
        {
            LoggerWritter.WriteLineForWinService("Ios Push Notification send method start", false);

            StringBuilder sb = new StringBuilder();
            sb = new StringBuilder();
            sb.AppendLine("------------------------------------");
            sb.AppendLine("Ios Push Notification send method start");
            sb.AppendLine("deviceId:" + deviceId);
            sb.AppendLine("NotificationCode:" + NotificationCode);
            sb.AppendLine("NotificationId:" + NotificationId);


            string result = string.Empty;

            try
            {
                // The same Int16 range rule for the port setting applies as in
                // IosPushNotification.
                Int32 port = Convert.ToInt16(ConfigurationManager.AppSettings["IOSPort"]);

                string deviceToken = deviceId;

                string hostName = ConfigurationManager.AppSettings["IOShostName"];
                string fileName = ConfigurationManager.AppSettings["IOSfileName"];

                FileInfo f = new FileInfo(fileName);

                var exePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var certificateFullPath = Path.Combine(exePath + "\\", fileName);

                var certificate = new X509Certificate2(File.ReadAllBytes(certificateFullPath), "");
                X509Certificate2Collection certificatesCollection = new X509Certificate2Collection(certificate);

                PushNotificationModel modelPushNotification = new PushNotificationModel();

                TcpClient client = new TcpClient(hostName, port);
                SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

                stream.AuthenticateAsClient(hostName, certificatesCollection, SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default, false);

                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write((byte)2);

                // ----------**************** Prepare Message Payload it is JSON format as documented for APNS
                IDictionary<string, object> jsonPN = null;
                if (jsonObjectPN != null)
                    jsonPN = jsonObjectPN.ToDictionary(pair => pair.Key, pair => pair.Value);

                var serializerPN = new JavaScriptSerializer();
                string serializedPN = serializerPN.Serialize(jsonPN);

                string aps = "";
                string payload = "\"\"";
                string ioOp = "";
                try
                {
                    if (jsonPN["Operation"].ToString().ToLower() == "o")
                    {
                        ioOp = "0";
                    }
                    else if (jsonPN["Operation"].ToString().ToLower() == "c")
                    {
                        ioOp = "1";
                    }
                }
                catch { }
                // The Dsc payload is still built for 204, 234 and 224, but only 204 and 200 keep
                // it. 234 and 224 fall to the final else, where data is rebuilt without Dsc. Their
                // key lookups still run here, so a missing key fails the send anyway.
                if (NotificationCode == 204)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"Site\":\"" + JsonText(jsonPN["SiteId"].ToString()) + "\",\"Ast\":\"" + JsonText(jsonPN["AssetName"].ToString()) + "\",\"Lck\":\"" + JsonText(jsonPN["LockId"].ToString()) + "\",\"Op\":\"" + ioOp.ToString() + "\",\"UId\":\"" + JsonText(jsonPN["UserId"].ToString()) + "\"}";
                }
                else if (NotificationCode == 234)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"Site\":\"" + JsonText(jsonPN["Site1"].ToString()) + "\",\"Ast\":\"" + JsonText(jsonPN["Ast1"].ToString()) + "\",\"Site2\":\"" + JsonText(jsonPN["Site2"].ToString()) + "\",\"Ast2\":\"" + JsonText(jsonPN["Ast2"].ToString()) + "\",\"Lck\":\"" + JsonText(jsonPN["Lck"].ToString()) + "\"}";
                }
                else if (NotificationCode == 224)
                {
                    payload = "{\"Usr\":\"" + JsonText(jsonPN["User"].ToString()) + "\",\"KeyNo\":\"" + JsonText(jsonPN["KeyNo"].ToString()) + "\"}";
                }

                string data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + ",\"Dsc\":" + payload + "}";
                string alert = "{\"content-available\":1}";

                if (NotificationCode == 204)
                {
                    // The body is the word By followed by the escaped user, so a user Ann gives
                    // the body By Ann.
                    alert = "{\"alert\":{\"title\":\"Access Auth\",\"body\":\"By " + JsonText(jsonPN["User"]) + "\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }

                else if (NotificationCode == 200)
                {
                    string message = Convert.ToString(jsonPN["Message"]);
                    // The title is fixed text, and only the Message value comes from the caller.
                    alert = "{\"alert\":{\"title\":\"Dormenia Mobile\",\"body\":\"" + JsonText(message) + "\"}}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }

                else
                {
                    data = "{\"Id\":" + NotificationId + ",\"Code\":" + NotificationCode + "}";
                    aps = "{\"aps\":" + alert + ",\"data\":" + data + "}";
                }

                byte[] apsBytes = Encoding.UTF8.GetBytes(aps);
                // Frame assembly repeats IosPushNotification step for step, with the same 38-byte
                // overhead for a 32-byte token.
                int frameLength = 38 + apsBytes.Length;

                writeIntBytesAsBigEndian(writer, frameLength, 4);

                //Device Token

                writer.Write((byte)1);

                byte[] deviceToken1 = HexStringToByteArray(deviceToken.ToUpper());

                writeIntBytesAsBigEndian(writer, deviceToken1.Length, 2);

                writer.Write(deviceToken1);

                // Payload(JSON)

                sb.AppendLine("aps: " + aps);
                sb.AppendLine("aps length: " + aps.Length);

                writer.Write((byte)2);

                writeIntBytesAsBigEndian(writer, apsBytes.Length, 2);

                writer.Write(apsBytes, 0, apsBytes.Length);

                writer.Flush();

                byte[] array = memoryStream.ToArray();

                // As in IosPushNotification, nothing is read back after the write, so success only
                // means no exception occurred.
                stream.Write(array);
                stream.Flush();

                client.Close();
            }
            catch (AuthenticationException ex)
            {
                LoggerWritter.WriteLineForWinService(ex.Message, false);
                result = "{\"success\":0}";
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteLineForWinService(ex.Message, false);
                result = "{\"success\":0}";
            }

            sb.AppendLine("------------------------------------");

            LoggerWritter.WriteLineForWinService(sb.ToString(), true);

            LoggerWritter.WriteLineForWinService("Ios Push Notification send method end", false);

            return string.IsNullOrEmpty(result) ? "{\"success\":1}" : result;
        }

        /// <summary>
        ///   Writes an integer as big-endian bytes
        /// </summary>
        /// <example>
        ///   <code>
        /// writeIntBytesAsBigEndian(<paramref name="writer"/>, <paramref name="value"/>, <paramref name="bytesCount"/>);
        ///   </code>
        /// </example>
        /// <param name="writer"> Writer</param>
        /// <param name="value"> Value</param>
        /// <param name="bytesCount"> Bytes Count</param>
        private static void writeIntBytesAsBigEndian(BinaryWriter writer, int value, int bytesCount)
        {
            // BitConverter yields bytes in host order, and reversing them gives big-endian order
            // on a little-endian host. For a count of 2 the value is cast to short, keeping its
            // low 16 bits, so 300 becomes 01 2C. Any count other than 2, 4 or 8 writes nothing.
            byte[] bytes = null;

            if (bytesCount == 2)
                bytes = BitConverter.GetBytes((short)value);
            else if (bytesCount == 4)
                bytes = BitConverter.GetBytes(value);
            else if (bytesCount == 8)
                bytes = BitConverter.GetBytes((long)value);

            if (bytes != null)
            {
                Array.Reverse(bytes);
                writer.Write(bytes, 0, bytesCount);
            }
        }

        /// <summary>
        ///   Copies and Close 
        /// </summary>
        /// <example>
        ///   <code>
        /// CopyAndClose(<paramref name="inputStream"/>);
        ///   </code>
        /// </example>
        /// <param name="inputStream"> Input Stream</param>
        private static System.IO.Stream CopyAndClose(System.IO.Stream inputStream)
        {
            // Copies the whole input into a new MemoryStream in 258-byte reads, rewinds it to
            // position 0 so it can be read from the start, and closes the input. The caller owns
            // the returned stream.
            const int readSize = 258;
            byte[] buffer = new byte[readSize];

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            int count = inputStream.Read(buffer, 0, readSize);

            while (count > 0)
            {
                ms.Write(buffer, 0, count);
                count = inputStream.Read(buffer, 0, readSize);
            }

            ms.Position = 0;

            inputStream.Close();

            return ms;
        }

        /// <summary>
        /// Posts a fixed sample data message to one Android device using the configured key and
        /// URL. Returns the response body, or an empty string on any error, which is logged by
        /// message only.
        /// </summary>
        public string AndroidCheckingPushNotification(string deviceId1)
        {
            string resultPush = string.Empty;
            try
            {
                string serverKey = ConfigurationManager.AppSettings["AndroidServerKey"];
                string serverURL = ConfigurationManager.AppSettings["AndroidServerURL"];
                string deviceId = deviceId1;
                WebRequest request = WebRequest.Create(serverURL);
                request.Method = @"post";
                request.ContentType = "application/json";

                var payload = new
                {
                    to = deviceId,
                    data = new
                    {
                        message = "aaaa",
                        title = "kjkjkjkjkjk",
                        icon = "myicon"
                    },
                };

                var serializer = new JavaScriptSerializer();
                var json = serializer.Serialize(payload);

                Byte[] byteArray = Encoding.UTF8.GetBytes(json);
                request.Headers.Add(string.Format("Authorization: key={0}", serverKey));
                request.ContentLength = byteArray.Length;

                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);

                    using (WebResponse tResponse = request.GetResponse())
                    {
                        using (Stream dataStreamResponse = tResponse.GetResponseStream())
                        {
                            using (StreamReader tReader = new StreamReader(dataStreamResponse))
                            {
                                String responseFromFirebaseServer = tReader.ReadToEnd();
                                resultPush = responseFromFirebaseServer;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string errorMsg = e.Message;
                LoggerWritter.WriteLine(errorMsg, false);
                if (e is WebException && ((WebException)e).Response != null) ((WebException)e).Response.Dispose();
            }
            return resultPush;
        }

        /// <summary>
        /// Sends a fixed sample alert to a fixed token using the frame with command byte 0 and no
        /// overall frame length. The frame holds a 2-byte token length of 32, the token, then a
        /// 2-byte payload length and the payload.
        /// </summary>
        public void IosCheckingPushNotification()
        {
            Int32 port = Convert.ToInt16(ConfigurationManager.AppSettings["IOSPort"]);
            string deviceToken = "9cabce98dc5fc956b03c6f7ac7c12d68179f7fd95efa1eec11a608aff6bbbf75";
            string hostName = ConfigurationManager.AppSettings["IOShostName"];
            string fileName = ConfigurationManager.AppSettings["IOSfileName"];

            FileInfo f = new FileInfo(fileName);
            // FileInfo.FullName resolves the file name against the current working directory,
            // whereas the send methods use the entry assembly's directory.
            string certificatePath = f.FullName;
            var certificate = new X509Certificate2(File.ReadAllBytes(certificatePath), "");
            X509Certificate2Collection certificatesCollection = new X509Certificate2Collection(certificate);
            // The certificate read and the connection both happen before the try, so their errors
            // reach the caller instead of being logged.
            TcpClient client = new TcpClient(hostName, port);
            SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
            try
            {
                // This handshake allows only TLS 1.2.
                stream.AuthenticateAsClient(hostName, certificatesCollection, System.Security.Authentication.SslProtocols.Tls12, false);

                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(memoryStream);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((byte)32);

                writer.Write(HexStringToByteArray(deviceToken.ToUpper()));

                string payload = "{\"aps\":{\"alert\":\"Hi,, This Is a Sample Push Notification For IPhone..\",\"badge\":1,\"sound\":\"default\"}}";

                // The payload length goes out as a zero high byte followed by a low byte cast from
                // the character count. The sample payload is ASCII, so its characters and bytes
                // match.
                writer.Write((byte)0);
                writer.Write((byte)payload.Length);

                byte[] b1 = System.Text.Encoding.UTF8.GetBytes(payload);
                writer.Write(b1);
                writer.Flush();

                byte[] array = memoryStream.ToArray();
                stream.Write(array);
                stream.Flush();
                client.Close();
            }
            catch (AuthenticationException ex)
            {
                client.Close();

                LoggerWritter.WriteLine(ex.Message, false);
            }
            catch (Exception ex)
            {
                client.Close();

                LoggerWritter.WriteLine(ex.Message, false);
            }
        }


        /// <summary>
        /// Accepts the server certificate only when the platform reports no policy errors.
        /// Otherwise it prints the error flags to the console and returns false, which makes
        /// AuthenticateAsClient throw AuthenticationException.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            Console.WriteLine("Certificate error: {0}", sslPolicyErrors);
            return false;
        }

        /// <summary>
        /// Parses two hex characters into one byte at each even index, so 0AFF gives 0x0A and 0xFF;
        /// upper and lower case both parse. An odd length makes the last Substring throw
        /// ArgumentOutOfRangeException, and a non-hex character throws FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns the value's text escaped for use between JSON quotes. It serializes the text as
        /// a JSON string and strips the outer quotes, so a"b gives a\"b. A null value converts to
        /// empty text and returns an empty string.
        /// </summary>
        private static string JsonText(object value)
        {
            string quoted = new JavaScriptSerializer().Serialize(Convert.ToString(value));
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
