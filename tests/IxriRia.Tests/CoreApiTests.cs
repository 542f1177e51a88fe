using System;
using System.Threading.Tasks;
using IxriRia;
using Xunit;

namespace IxriRia.Tests
{
    public class CoreApiTests
    {
        [Fact]
        public async Task ChecksAppIdAndCredentials()
        {
            Exception e = await Assert.ThrowsAsync<Exception>(() => new CoreApi("", new Credentials("UserTest", "<PASSWORD>")).GetDevices());
            Assert.Equal("AppId cannot be null.", e.Message);
            e = await Assert.ThrowsAsync<Exception>(() => new CoreApi("<APP_ID>", null).GetDevices());
            Assert.Equal("Credentials cannot be null.", e.Message);
        }
    }
}
