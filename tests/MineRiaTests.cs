using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Dormenia.Common.Entities;
using MineRia;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// MineRia (007) as scripts/mineria.sh runs it, with the stand-in encoder, called over net.tcp
    /// the way the desktop program calls it.
    /// </summary>
    public class MineRiaTests
    {
        class Callback : IOperationCallback, IAcsysconnectAgentCallback
        {
            public void OnCallbackReturn(CreateLocksResult createLocksResult) { }
            public void OnCallbackReturn(string message) { }
        }

        static T Client<T>(string address)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            return new DuplexChannelFactory<T>(new InstanceContext(new Callback()), binding, new EndpointAddress(address)).CreateChannel();
        }

        /// <summary>Asks until the engine has handshaken with the key in the slot, or 30 s pass.</summary>
        static KeyInformation KeyInfoWhen(IMineRia mineRia, Func<KeyInformation, bool> seen)
        {
            KeyInformation info = mineRia.QueryKeyInfo();
            for (int i = 0; i < 60 && !seen(info); i++)
            {
                Thread.Sleep(500);
                info = mineRia.QueryKeyInfo();
            }
            return info;
        }

        [Fact]
        public void QueryStatusAnswersReady()
        {
            Assert.True(Client<IMineRia>(Hosts.MineRia).QueryStatus());
        }

        [Fact]
        public void QueryKeyInfoShowsThePresentedKey()
        {
            var mineRia = Client<IMineRia>(Hosts.MineRia);
            File.WriteAllText(Hosts.EncoderKeyFile, "blank");
            try
            {
                Assert.True(KeyInfoWhen(mineRia, k => k.IsBlankKey).IsBlankKey);
            }
            finally
            {
                File.Delete(Hosts.EncoderKeyFile);
            }
        }

        [Fact]
        public void ControlServiceOperationsAnswerTrue()
        {
            var control = Client<IAcsysconnectControlService>(Hosts.MineRiaControl);
            Assert.True(control.Start() && control.Stop() && control.Pause() && control.Resume());
            Assert.True(control.ReattachEncoder() && control.DetachEncoder() && control.FindAndAttachEncoder());
            control.GetDisplayMessage();
        }
    }
}
