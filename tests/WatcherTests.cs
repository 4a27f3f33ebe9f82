using System;
using System.IO;
using System.Threading;
using com.bramero.util;
using Xunit;

namespace Bramero.Tests
{
    public class WatcherTests
    {
        // At its minute and day the schedule reaches SystemUtil's shutdown, which Mono has no
        // Windows API for: the call fails softly and only the log tells that it was reached.
        [Fact]
        public void PowerOffScheduleReachesShutdownAtItsTime()
        {
            // Only where the Windows shutdown call can't be made.
            if (Type.GetType("Mono.Runtime") == null) return;
            if (DateTime.Now.Second >= 55)
            {
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            }
            DateTime now = DateTime.Now;
            string[] weekDay = { "su", "mo", "tu", "we", "th", "fr", "sa" };
            XMLSettings.writeString("system_poweroff_schedule", "shutdown;" + now.ToString("HHmm") + ";" + weekDay[(int)now.DayOfWeek]);
            string log = AppUtil.GetAppPath() + "logs\\" + now.ToString("yyyyMM") + "\\" + now.ToString("dd") + "\\" + now.ToString("yyyyMMdd") + ".wat";
            try
            {
                Type powerOffType = typeof(com.bramero.watcher.WatcherForm).Assembly.GetType("com.bramero.watcher.PowerOff");
                object powerOff = Activator.CreateInstance(powerOffType, true);
                int before = File.Exists(log) ? File.ReadAllText(log).Split(new string[] { "do scheduled system shutdown" }, StringSplitOptions.None).Length : 1;

                powerOffType.GetMethod("checkPowerOffTime").Invoke(powerOff, new object[] { null });

                Assert.Equal(before + 1, File.ReadAllText(log).Split(new string[] { "do scheduled system shutdown" }, StringSplitOptions.None).Length);
            }
            finally
            {
                XMLSettings.writeString("system_poweroff_schedule", "");
            }
        }
    }
}
