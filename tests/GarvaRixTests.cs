using System.ServiceModel;
using GarvaRix;
using Xunit;

namespace BackEnd.Tests
{
    public class GarvaRixTests
    {
        static T Client<T>(string svc)
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            return new ChannelFactory<T>(binding, new EndpointAddress(Hosts.GarvaRixBase + svc)).CreateChannel();
        }

        [Fact]
        public void SampleServiceAnswers()
        {
            var service = Client<IService1>("/Service1.svc");
            Assert.Equal("You entered: 5", service.GetData(5));
            var composite = service.GetDataUsingDataContract(new CompositeType { BoolValue = true, StringValue = "Hello " });
            Assert.Equal("Hello Suffix", composite.StringValue);
        }
    }
}
