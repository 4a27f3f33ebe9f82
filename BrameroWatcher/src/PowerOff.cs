/*
 * Shuts down or restarts the machine on a weekly schedule read from the system_poweroff_schedule
 * setting. The setting is split on ';' into mode, time and days; for example,
 * "reboot;0330;mo,we,fr" reboots at 03:30 on Monday, Wednesday and Friday. A timer re-reads the
 * setting on every poll, so changes take effect without restarting the watcher.
 */
using System;
using System.Threading;

using com.bramero.logging;
using com.bramero.util;
using System.Management;

namespace com.bramero.watcher
{
    class PowerOff
    {
        private Timer timerPowerOff;

        private string powerOffMode = "";
        private string powerOffTime = "";
        private string powerOffDays = "";
        private string powerOffStr = "";

        /// <summary>
        /// Makes sure the raw schedule is logged only on the first read, not on every poll.
        /// </summary>
        private bool logPowerOffStr = true;

        /// <summary>
        /// Reads the schedule once at construction, so it is logged at startup before the timer
        /// runs.
        /// </summary>
        public PowerOff()
        {
            try
            {
                readPowerOffTime();
            }
            catch (Exception ex)
            {
                Logger.watcher("[PowerOff]error: " + ex.Message);
            }
        }

        /// <summary>
        /// The first poll comes after 10 s and then every 30 s, so each clock minute normally gets
        /// at least one poll to match against.
        /// </summary>
        public void startTimer()
        {
            //delay launch
            long launchDelayMilliSec = 10 * 1000;

            //the number of milliseconds between invocations of callback
            long intervalMilliSec = 30 * 1000;

            TimerCallback callback = new TimerCallback(checkPowerOffTime);
            timerPowerOff = new Timer(callback, null, launchDelayMilliSec, intervalMilliSec);

            Logger.watcher ("[Watcher]Start PowerOffTimer");
        }

        private void readPowerOffTime()
        {
            try
            {
                // The fields are cleared first so that a removed or malformed schedule disables
                // the check.
                powerOffMode = "";
                powerOffTime = "";
                powerOffDays = "";

                powerOffStr = XMLSettings.readString("system_poweroff_schedule");

                if (powerOffStr != null && powerOffStr != "")
                {
                    string splitter = ";";
                    char[] splitchar = splitter.ToCharArray();

                    string[] mods = powerOffStr.Split(splitchar);
                    // With fewer than three parts the fields stay empty; parts beyond the third
                    // are ignored.
                    if (mods != null && mods.Length > 2)
                    {
                        powerOffMode = mods[0];
                        powerOffTime = mods[1];
                        powerOffDays = mods[2];
                    }
                }

                if (logPowerOffStr)
                {
                    logPowerOffStr = false;

                    Logger.watcher("[Watcher]readPowerOffTime: system_poweroff_schedule=" + powerOffStr);
                }
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]readPowerOffTime error: " + ex.Message);
            }
        }

        public void checkPowerOffTime(Object stateInfo)
        {
            try
            {
                readPowerOffTime();

                // If any part is empty there is no schedule, and nothing happens.
                if ( string.IsNullOrEmpty(powerOffMode) || string.IsNullOrEmpty(powerOffTime) || string.IsNullOrEmpty(powerOffDays))
                    return;


                bool timeMatch = false;
                bool dayMatch = false;

                DateTime currDT = DateTime.Now;
                // DayOfWeek casts to 0 for Sunday through 6 for Saturday, which indexes weekDay.
                int dw = (int)currDT.DayOfWeek;
                string[] weekDay = {"su", "mo", "tu", "we", "th", "fr", "sa"};
                string currDay = weekDay[dw];

                // This is a case-insensitive substring test, so "mo,we" and "mowe" both match
                // Monday.
                if (powerOffDays.ToLower().Contains(currDay))
                {
                    dayMatch = true;
                }
                else
                {
                    return;
                }

                // Builds the current time as 24-hour HHmm with zero padding; 9:05 becomes "0905".
                // The configured time must be exactly in this form, so "9:05" or "905" never
                // matches.
                string currH = currDT.Hour.ToString();
                if (currH.Length == 1)
                    currH = "0" + currH;

                string currM = currDT.Minute.ToString();
                if (currM.Length == 1)
                    currM = "0" + currM;

                if (powerOffTime.Equals(currH + currM))
                {
                    timeMatch = true;
                }

                if (timeMatch)
                {
                    if (dayMatch)
                    {
                        // all match
                        if (powerOffMode.ToLower() == "shutdown")
                        {
                            Logger.watcher("[Watcher]do scheduled system shutdown");
                            SystemUtil.shutdown();
                        }
                        else if (powerOffMode.ToLower() == "reboot")
                        {
                            Logger.watcher("[Watcher]do scheduled system reboot");
                            SystemUtil.restart();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]checkPowerOffTime error: " + ex.Message);
            }
        }
    }
}
