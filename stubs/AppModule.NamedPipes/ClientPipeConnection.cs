// Stand-in for the outside named-pipes library (AppModule.NamedPipes / AppModule.InterProcessComm),
// written from its caller (001 FunctionFactory.SendCommandToConnect): a pipe client over
// System.IO.Pipes that writes a text as UTF-8.
using System;
using System.IO.Pipes;
using System.Text;
using AppModule.InterProcessComm;

namespace AppModule.InterProcessComm
{
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();
        void Write(string text);
        void Close();
    }
}

namespace AppModule.NamedPipes
{
    public class ClientPipeConnection : IInterProcessConnection
    {
        private readonly NamedPipeClientStream pipe;

        /// <summary>
        /// pipeName on server ("." is this machine).
        /// </summary>
        public ClientPipeConnection(string pipeName, string server)
        {
            pipe = new NamedPipeClientStream(server, pipeName, PipeDirection.Out);
        }

        /// <summary>
        /// Waits up to 5 seconds for the server.
        /// </summary>
        public void Connect()
        {
            pipe.Connect(5000);
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            pipe.Write(bytes, 0, bytes.Length);
            pipe.Flush();
        }

        public void Close()
        {
            pipe.Close();
        }

        public void Dispose()
        {
            pipe.Dispose();
        }
    }
}
