// Stand-in for the Android push service that 004's PushNotificationHelper (AndroidPushNotification,
// AndroidCheckingPushNotification) posts to at the setting AndroidServerURL. Written from those
// callers: it takes a POST to /fcm/send with a JSON body {to, data:{...}} and the header
// "Authorization: key=<AndroidServerKey>". A wrong or missing key is refused with 401, a body that is
// not a JSON object with a data object with 400 (the code then returns empty text); a message without
// a device ("to") is answered as a failure. Each message is recorded as one line in
// RUNDIR/AndroidPush.messages.txt and answered with {"success","failure","results":[{"message_id"}]},
// the id worked out from the message. The server key this stand-in issues is ServerKey below (the
// tests' App.config carries it). Usage: AndroidPush <port> <RUNDIR>
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AndroidPushStandIn
{
    static class Program
    {
        const string ServerKey = "cyvanex-android-push-stand-in-key";
        static string records;
        static long sent;

        static void Main(string[] args)
        {
            records = Path.Combine(args[1], "AndroidPush.messages.txt");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Android push stand-in listening on http://127.0.0.1:" + args[0] + "/fcm/send");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/fcm/send")
            {
                Refuse(context, 404, "no such endpoint: " + request.HttpMethod + " " + request.Url.AbsolutePath);
                return;
            }
            if (request.Headers["Authorization"] != "key=" + ServerKey)
            {
                Refuse(context, 401, "wrong server key");
                return;
            }
            if (request.ContentType == null || !request.ContentType.StartsWith("application/json"))
            {
                Refuse(context, 400, "content type " + request.ContentType);
                return;
            }
            string to;
            string data;
            try
            {
                using (JsonDocument json = JsonDocument.Parse(body))
                {
                    JsonElement root = json.RootElement, toElement, dataElement;
                    if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("data", out dataElement) || dataElement.ValueKind != JsonValueKind.Object)
                    {
                        Refuse(context, 400, "no data object in " + body);
                        return;
                    }
                    to = root.TryGetProperty("to", out toElement) && toElement.ValueKind == JsonValueKind.String ? toElement.GetString() : "";
                    data = dataElement.GetRawText();
                }
            }
            catch (JsonException e)
            {
                Refuse(context, 400, "body is no JSON: " + e.Message);
                return;
            }

            string result;
            if (to == "")
            {
                Record("failed (no device) data=" + data);
                result = "{\"success\":0,\"failure\":1,\"results\":[{\"error\":\"MissingRegistration\"}]}";
            }
            else
            {
                string messageId = "0:" + (++sent) + "%" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(body)), 0, 8).ToLowerInvariant();
                Record("to=" + to + " data=" + data + " message_id=" + messageId);
                result = "{\"success\":1,\"failure\":0,\"results\":[{\"message_id\":\"" + messageId + "\"}]}";
            }
            Write(context, 200, "application/json", result);
        }

        static void Refuse(HttpListenerContext context, int status, string problem)
        {
            Record("refused " + status + " (" + problem + ")");
            Write(context, status, "text/plain", problem);
        }

        static void Write(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void Record(string line)
        {
            File.AppendAllText(records, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
