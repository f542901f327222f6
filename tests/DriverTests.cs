using System.Linq;
using Xunit;

namespace Talrator.EvraBex.Tests
{
    [Collection("Driver")]
    public class DriverTests
    {
        readonly DriverFixture _driver;

        public DriverTests(DriverFixture driver)
        {
            _driver = driver;
        }

        [Fact]
        public void FireAlarmBecomesAVxAlarm()
        {
            Assert.Equal("HTTP/1.1 200 OK", _driver.Send("alarm-fire.xml").Trim());
            var vx = _driver.WaitForVxEvent(DriverFixture.Connection + "#cde38208-bcf1-4c13-b042-4a1cda437425");
            Assert.NotNull(vx);
            Assert.Equal("external/JCIP2000/Fire Alarm", vx[1]);
        }
    }
}
