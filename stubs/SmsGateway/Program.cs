// Stand-in for the SMS gateway that 004's CgsCodeInvokingMgr.SendResultToRequesterViaInfobip posts
// the reply to a code request to, at the setting InfobipServerURL. Written from that caller: it takes
// a POST to /api/v3/sendsms/xml of the XML the code serializes (InfobipSms):
//   <SMS><authentication><username/><password/></authentication>
//        <message><sender/><text/><type/><recipients><gsm/>...</recipients></message></SMS>
// and answers <results><result><status/><messageid/><destination/></result>...</results>, one result
// per recipient, which the code reads at /results/result/status (0: sent). Its statuses: 0 sent, 1
// the account is not this gateway's (Account below; the tests' App.config carries it), 2 the
// recipient is not a phone number (7 to 15 digits, a leading + allowed), 3 no text or no sender. A
// body that is not such XML is refused with 400. Each message is recorded as one line per recipient
// in RUNDIR/SmsGateway.messages.txt (time, status, recipient, sender, type, text).
// Usage: SmsGateway <port> <RUNDIR>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SmsGatewayStandIn
{
    static class Program
    {
        const string Account = "cyvanex-sms", Password = "sms-stand-in-password";
        static string records;

        static void Main(string[] args)
        {
            records = Path.Combine(args[1], "SmsGateway.messages.txt");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("SMS gateway stand-in listening on http://127.0.0.1:" + args[0] + "/api/v3/sendsms/xml");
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
            if (!request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase) || request.Url.AbsolutePath != "/api/v3/sendsms/xml")
            {
                Reply(context, 404, "no such endpoint: " + request.HttpMethod + " " + request.Url.AbsolutePath);
                return;
            }
            XElement sms;
            try
            {
                sms = XElement.Parse(body);
            }
            catch (Exception e)
            {
                Reply(context, 400, "the body is not XML: " + e.Message);
                return;
            }
            XElement message = sms.Element("message");
            if (sms.Name != "SMS" || sms.Element("authentication") == null || message == null || message.Element("recipients") == null)
            {
                Reply(context, 400, "expected <SMS> with <authentication> and <message> with <recipients>");
                return;
            }
            string user = (string)sms.Element("authentication").Element("username");
            string password = (string)sms.Element("authentication").Element("password");
            string sender = (string)message.Element("sender") ?? "";
            string text = (string)message.Element("text") ?? "";
            string type = (string)message.Element("type") ?? "";
            var results = new XElement("results");
            foreach (string gsm in message.Element("recipients").Elements("gsm").Select(g => g.Value.Trim()))
            {
                int status = user != Account || password != Password ? 1
                    : !Regex.IsMatch(gsm, @"^\+?[0-9]{7,15}$") ? 2
                    : text.Length == 0 || sender.Length == 0 ? 3 : 0;
                string id = status == 0 ? MessageId(gsm, text) : "";
                results.Add(new XElement("result", new XElement("status", status), new XElement("messageid", id),
                    new XElement("destination", gsm)));
                File.AppendAllText(records, string.Format("{0:yyyy-MM-dd HH:mm:ss}\tstatus={1}\tto={2}\tfrom={3}\ttype={4}\ttext={5}\n",
                    DateTime.Now, status, gsm, sender, type, text.Replace("\r", "\\r").Replace("\n", "\\n")));
            }
            if (!results.HasElements)
            {
                Reply(context, 400, "the message has no <gsm> recipient");
                return;
            }
            byte[] answer = Encoding.UTF8.GetBytes(results.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
        }

        /// <summary>A message id worked out from the recipient, the text and the time it was sent.</summary>
        static string MessageId(string gsm, string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(gsm + "\n" + text + "\n" + DateTime.Now.Ticks));
            return Convert.ToHexString(hash, 0, 10).ToLowerInvariant();
        }

        static void Reply(HttpListenerContext context, int code, string text)
        {
            Console.WriteLine(code + " " + text);
            context.Response.StatusCode = code;
            byte[] answer = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(answer, 0, answer.Length);
        }
    }
}
