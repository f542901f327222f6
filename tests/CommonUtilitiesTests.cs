using System.IO;
using Talrator.EvraBex.Common.Utilities;
using Talrator.EvraBex.Server.SDKDriver;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    public class CommonUtilitiesTests
    {
        [Fact]
        public void LoadOfMissingFileGivesDefaults()
        {
            var settings = ServerSettings.Load(Path.Combine(Path.GetTempPath(), "no-such-config.xml"), TestLog.Instance);
            Assert.Empty(settings.JCIP2000Systems);
            Assert.Equal(18 + 13, Utilities.SituationsEnabledGenerator(settings.SituationsEnabled).Length);
        }
    }
}
