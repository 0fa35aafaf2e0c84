// Stand-in for Apple's binary push gateway, which 004's PushNotificationHelper (IosPushNotification,
// IosPushNotificationNew, IosCheckingPushNotification) reaches at the settings IOShostName/IOSPort.
// Written from those callers: TLS on 127.0.0.1 with the gateway certificate the run makes
// (RUNDIR/ios/gateway.crt, signed by the run's own CA, which the run trusts) and a client certificate
// required, which must be the one the run made for the code to load (RUNDIR/ios/client.crt). Then it
// reads the frames the code writes: command 2 (a 4-byte frame length, then items of id, 2-byte length,
// data: 1 the device token, 2 the JSON payload) and command 0 (2-byte token length, token, 2-byte
// payload length, payload). Each notification is checked (a 32-byte token, a JSON object payload
// holding an "aps" object, lengths that match) and recorded as one line in RUNDIR/ApplePush.messages.txt;
// a bad frame is recorded as rejected, answered with an error packet (command 8, a status, the
// notification id) and the connection closed. Usage: ApplePush <port> <RUNDIR>
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace ApplePushStandIn
{
    static class Program
    {
        static X509Certificate2 gateway, client;
        static string records;
        static readonly object recordLock = new object();

        static void Main(string[] args)
        {
            string certs = Path.Combine(args[1], "ios");
            gateway = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "gateway.crt"), Path.Combine(certs, "gateway.key"));
            gateway = X509CertificateLoader.LoadPkcs12(gateway.Export(X509ContentType.Pkcs12), null);
            client = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(certs, "client.crt"));
            records = Path.Combine(args[1], "ApplePush.messages.txt");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Apple push gateway stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var connection = listener.AcceptTcpClient();
                new Thread(() => Serve(connection)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient connection)
        {
            string peer = "";
            try
            {
                using (connection)
                using (var tls = new SslStream(connection.GetStream(), false, (s, cert, chain, errors) =>
                    cert != null && cert.GetCertHashString() == client.GetCertHashString()))
                {
                    tls.AuthenticateAsServer(gateway, true, SslProtocols.Tls12 | SslProtocols.Tls13, false);
                    peer = tls.RemoteCertificate.Subject;
                    while (true)
                    {
                        int command = tls.ReadByte();
                        if (command < 0) break;
                        byte[] token = null, payload = null;
                        uint id = 0;
                        if (command == 2)
                        {
                            byte[] frame = Read(tls, (int)ReadNumber(tls, 4));
                            for (int pos = 0; pos < frame.Length;)
                            {
                                if (pos + 3 > frame.Length) throw new InvalidDataException("frame item header cut short");
                                int item = frame[pos], length = frame[pos + 1] << 8 | frame[pos + 2];
                                if (pos + 3 + length > frame.Length) throw new InvalidDataException("frame item " + item + " longer than the frame");
                                byte[] data = new byte[length];
                                Array.Copy(frame, pos + 3, data, 0, length);
                                if (item == 1) token = data;
                                else if (item == 2) payload = data;
                                else if (item == 3 && length == 4) id = (uint)ReadNumber(new MemoryStream(data), 4);
                                pos += 3 + length;
                            }
                        }
                        else if (command == 0)
                        {
                            token = Read(tls, (int)ReadNumber(tls, 2));
                            payload = Read(tls, (int)ReadNumber(tls, 2));
                        }
                        else
                        {
                            Reject(tls, 1, id, "unknown command " + command, peer);
                            break;
                        }
                        string problem = Check(token, payload);
                        if (problem != null)
                        {
                            Reject(tls, (byte)(problem.StartsWith("token") ? 5 : 7), id, problem, peer);
                            break;
                        }
                        Record(string.Format("command {0} token={1} payload={2} client=\"{3}\"", command,
                            Convert.ToHexString(token).ToLowerInvariant(), Encoding.UTF8.GetString(payload), peer));
                    }
                }
            }
            catch (Exception e)
            {
                Record("rejected connection (" + e.Message + ") client=\"" + peer + "\"");
            }
        }

        static string Check(byte[] token, byte[] payload)
        {
            if (token == null || token.Length != 32) return "token of " + (token == null ? 0 : token.Length) + " bytes, not 32";
            if (payload == null || payload.Length == 0) return "payload missing";
            try
            {
                using (var json = JsonDocument.Parse(payload))
                {
                    if (json.RootElement.ValueKind != JsonValueKind.Object) return "payload is no JSON object";
                    JsonElement aps;
                    if (!json.RootElement.TryGetProperty("aps", out aps) || aps.ValueKind != JsonValueKind.Object)
                        return "payload has no aps object";
                }
            }
            catch (JsonException e)
            {
                return "payload is no JSON: " + e.Message;
            }
            return null;
        }

        static void Reject(Stream tls, byte status, uint id, string problem, string peer)
        {
            Record("rejected (" + problem + ") client=\"" + peer + "\"");
            tls.Write(new byte[] { 8, status, (byte)(id >> 24), (byte)(id >> 16), (byte)(id >> 8), (byte)id });
            tls.Flush();
        }

        static void Record(string line)
        {
            lock (recordLock)
            {
                File.AppendAllText(records, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            }
            Console.WriteLine(line);
        }

        static long ReadNumber(Stream s, int bytes)
        {
            long n = 0;
            foreach (byte b in Read(s, bytes)) n = n << 8 | b;
            return n;
        }

        static byte[] Read(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            s.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
