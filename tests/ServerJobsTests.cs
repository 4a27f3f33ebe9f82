using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using com.bramero.forms;
using com.bramero.threads;
using com.bramero.util;
using Xunit;

namespace Bramero.Tests
{
    // sBramero's watchdog, display schedule and RS232 jobs. They start VallaRen.exe and
    // BrameroWatcher.exe from the application folder, so they run in an application domain whose
    // folder holds its own settings, an RS232 device file and stand-ins of these two programs,
    // each of which writes "<name>.started" beside itself and exits. AppUtil finds programs by
    // name on the whole machine, so no other VallaRen or BrameroWatcher may run meanwhile.
    public class ServerJobsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bramero_jobs_" + Guid.NewGuid().ToString("N")) + "/";
        private readonly AppDomain domain;
        private readonly InFolder server;

        public ServerJobsTests()
        {
            Directory.CreateDirectory(dir + "rs232");
            File.WriteAllText(dir + "Bramero.exe.config", "<configuration><appSettings><add key=\"rs232Type\" value=\"jobs_led\" />"
                + "<add key=\"rs232Port\" value=\"/dev/bramero-jobs-none\" /></appSettings></configuration>");
            File.WriteAllText(dir + "rs232/jobs_led.xml", "<hardwares><hardware name=\"led\"><desc>test panel</desc><properties><baudrate>9600</baudrate></properties>"
                + "<commands><command name=\"panel_on\" action=\"display_on\"><exec>0A 01</exec></command>"
                + "<command name=\"power_off\"><exec>0A 02</exec></command></commands></hardware></hardwares>");
            StandIn("VallaRen");
            StandIn("BrameroWatcher");
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = dir;
            domain = AppDomain.CreateDomain("jobs", null, setup);
            server = (InFolder)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(InFolder).Assembly.CodeBase).LocalPath, typeof(InFolder).FullName);
        }

        public void Dispose()
        {
            try { AppDomain.Unload(domain); } catch (Exception) { }
            Directory.Delete(dir, true);
        }

        // The watchdog starts an absent player, and the watcher once the server has run an hour.
        [Fact]
        public void CheckPlayerStatusStartsAnAbsentPlayerAndLaterTheWatcher()
        {
            Assert.Equal(1, server.CheckPlayer(61, true));
            Assert.True(Started("VallaRen"));
            Assert.True(Started("BrameroWatcher"));
        }

        // While the display is off an absent player is expected; within the first hour there is no
        // watcher; and a missing VallaRen.exe clears the count that would restart the computer.
        [Fact]
        public void CheckPlayerStatusLeavesThePlayerOffOrMissingAlone()
        {
            Assert.Equal(0, server.CheckPlayer(59, false));
            File.Delete(dir + "VallaRen.exe");
            Assert.Equal(0, server.CheckPlayer(59, true));
            Thread.Sleep(1000);
            Assert.False(File.Exists(dir + "VallaRen.started"));
            Assert.False(File.Exists(dir + "BrameroWatcher.started"));
        }

        // A daily schedule that is on now starts the player and sends the device file's
        // display_on command on the configured port, which is not there: it is logged and the job
        // goes on.
        [Fact]
        public void DisplayScheduleOnStartsThePlayerAndSendsTheRS232Command()
        {
            string log = server.CheckDisplay(false, "", Today() + ":0000-2359", 0, 0);
            Assert.True(Sent(log, "panel_on"));
            Assert.True(Started("VallaRen"));
        }

        // display_power wins over the schedule; only today's entry of dailySchedule counts, and
        // any of its segments; an end of 0 is the end of the day; "NONE" hands over to
        // playerStartTime/playerStopTime, which may wrap past midnight. Off sends the raw
        // power_off command where no command has the display_off action.
        [Fact]
        public void DisplayPowerRulesDecideOnOrOff()
        {
            Assert.Equal("off", Display("OFF", Today() + ":0000-2359", 0, 0));
            Assert.Equal("on", Display("On", Today() + ":off", 0, 0));
            Assert.Equal("off", Display("schedule", Other() + ":0000-2359;" + Today() + ":off", 0, 0));
            Assert.Equal("on", Display("", Other() + ":off;" + Today() + ":" + Hhmm(60) + "-" + Hhmm(90) + ",0000-0", 0, 0));
            Assert.Equal("off", Display("", Today() + ":" + Hhmm(60) + "-" + Hhmm(90) + "," + Hhmm(120) + "-" + Hhmm(150), 0, 0));
            Assert.Equal("on", Display("", "NONE", int.Parse(Hhmm(-60)), int.Parse(Hhmm(-120))));
            Assert.Equal("off", Display("", "NONE", int.Parse(Hhmm(60)), int.Parse(Hhmm(-60))));
        }

        // The RS232 commands of the device file go to the port that rs232Port names.
        [Fact]
        public void RS232CommandOfTheDeviceFileGoesToTheConfiguredPort()
        {
            string log = server.SendRS232("power_off");
            Assert.True(Sent(log, "power_off"));
            Assert.StartsWith("0A 02|/dev/bramero-jobs-none|9600|", log);
        }

        private string Display(string power, string daily, int start, int stop)
        {
            string log = server.CheckDisplay(true, power, daily, start, stop);
            return Sent(log, "panel_on") ? (Sent(log, "power_off") ? "both" : "on") : (Sent(log, "power_off") ? "off" : "none");
        }

        private static bool Sent(string log, string command)
        {
            return log.Contains(" " + command + " error");
        }

        private static string Today()
        {
            return ((int)DateTime.Now.DayOfWeek).ToString();
        }

        private static string Other()
        {
            return (((int)DateTime.Now.DayOfWeek + 1) % 7).ToString();
        }

        private static string Hhmm(int minutes)
        {
            return DateTime.Now.AddMinutes(minutes).ToString("HHmm");
        }

        // The stand-in has run and ended, so that the next check does not find it running.
        private bool Started(string name)
        {
            for (int i = 0; i < 100 && (!File.Exists(dir + name + ".started") || AppUtil.isAppRunning(name)); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(dir + name + ".started");
        }

        private void StandIn(string name)
        {
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            TypeBuilder type = assembly.DefineDynamicModule(name, name + ".exe").DefineType("StandIn");
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            ILGenerator il = main.GetILGenerator();
            il.Emit(OpCodes.Ldstr, dir + name + ".started");
            il.Emit(OpCodes.Ldstr, "");
            il.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllText", new Type[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name + ".exe");
        }

        // sBramero's parts as the program joins them, run in the stand-ins' folder.
        public class InFolder : MarshalByRefObject
        {
            private sBramero form;

            // The domain's folder is the stand-ins' one: assemblies that are asked for by name
            // come from the tests' folder.
            public InFolder()
            {
                string bin = Path.GetDirectoryName(new Uri(typeof(InFolder).Assembly.CodeBase).LocalPath) + "/";
                AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
                {
                    string name = bin + new AssemblyName(e.Name).Name + ".dll";
                    return File.Exists(name) ? Assembly.LoadFrom(name) : null;
                };
            }

            // One watchdog check, the server having started that many minutes ago; returns the
            // count of failed player starts.
            public int CheckPlayer(int minutes, bool display_on)
            {
                sBramero.StartTime = DateTime.Now.AddMinutes(-minutes);
                sBramero.DISPLAY_ON = display_on;
                CheckPlayerStatus check = new CheckPlayerStatus(null);
                typeof(CheckPlayerStatus).GetMethod("CheckPlayerCallBack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(check, new object[] { null });
                check.Dispose();
                return check.errorRunPlayerIndex;
            }

            // One display check with these settings; returns what it logged.
            public string CheckDisplay(bool display_on, string power, string daily, int start, int stop)
            {
                XMLSettings.writeString("display_power", power);
                XMLSettings.writeString("dailySchedule", daily);
                XMLSettings.writeString("playerStartTime", start.ToString());
                XMLSettings.writeString("playerStopTime", stop.ToString());
                sBramero.DISPLAY_ON = display_on;
                return Logged(delegate
                {
                    DisplayManager manager = new DisplayManager(Form());
                    manager.checkDisplay(null);
                    manager.Dispose();
                });
            }

            // The command as the device file and rs232Port give it, then what sending it logged.
            public string SendRS232(string command)
            {
                return Form().RS232_MANAGER.getCommand(command).ToLongString() + "\n"
                    + Logged(delegate { Form().RS232_MANAGER.sendCommand(command); });
            }

            private sBramero Form()
            {
                if (form == null)
                {
                    form = new sBramero(new string[0]);
                    form.StartRS232();
                }
                return form;
            }

            private static string Logged(ThreadStart job)
            {
                DateTime now = DateTime.Now;
                string log = AppUtil.GetAppPath() + "logs\\" + now.ToString("yyyyMM") + "\\" + now.ToString("dd") + "\\" + now.ToString("yyyyMMdd") + ".log";
                long start = File.Exists(log) ? new FileInfo(log).Length : 0;
                job();
                string text = File.ReadAllText(log);
                return text.Substring((int)Math.Min(start, text.Length));
            }
        }
    }
}
