using System.ServiceModel;
using Solsaren.Jalvatra.Snapper.Service.ScreenRecordingService;
using Xunit;

namespace Snapper.Tests.Contracts
{
    /// <summary>
    /// The screen recording reaches the call-property service through a WCF channel of its
    /// contract; making the channel calls no one.
    /// </summary>
    public class CallPropertyTests
    {
        [Fact]
        public void The_call_property_service_channel_can_be_made()
        {
            var manager = new CallPropertyServiceManager(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:9/CallProperty.svc"));

            var channel = manager.CreateCallPropertyServiceChannel();

            Assert.NotNull(channel);
            ((ICommunicationObject)channel).Abort();
        }
    }
}
