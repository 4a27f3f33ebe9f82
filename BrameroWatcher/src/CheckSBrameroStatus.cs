/*
 * Supervises the sBramero process from a repeating timer. Each tick either starts sBramero when it
 * is not running or sends it a probe message and arms a one-shot timeout. A reply reaches
 * WatcherForm, which stores the text in receiveSBrameroText and calls getSBrameroResponse to
 * cancel the timeout and clear both failure counters. If the timeout fires first, checkStatus
 * counts a missed reply. Enough misses make the watcher kill sBramero, and enough failed starts or
 * failed kills restart the system. The counters, the reply text and the timer and thread fields
 * are shared by timer threads, the probe thread and the form's message handler.
 */
using System;
using System.Threading;
using System.IO;

using com.bramero.logging;
using com.bramero.util;
using System.Management;


namespace com.bramero.watcher
{
    public class CheckSBrameroStatus:IDisposable
    {
        private Timer checkTimer;
        /// <summary>
        /// One-shot timeout for the probe in flight. It is null when no probe is pending, is set by
        /// checkSBrameroCallBack, and is cleared by getSBrameroResponse, checkThreadCallBack or
        /// Dispose.
        /// </summary>
        private Timer checkThreadTimer;
        private WatcherForm watcher;
        private Thread sBrameroThread;

        //the count of sBramero responses with no value  
        public int errorResponseSBrameroIndex = 0;  
        /// <summary>
        /// Counts ticks that found sBramero not running, plus failed kills. Any reply clears it,
        /// and so does a missing sBramero.exe. When it reaches NUM_CHECKS_BEFORE_REBOOT the system
        /// is restarted.
        /// </summary>
        public int errorRunSBrameroIndex = 0;
        
        /// <summary>
        /// These are defaults. The constructor replaces each one with its setting unless that
        /// setting is 1 or less.
        /// </summary>
        private int NUM_CHECKS_BEFORE_KILL_PLAYER = 10;
        private int NUM_CHECKS_BEFORE_REBOOT = 3;

        /// <summary>
        /// Seconds to wait for a probe reply (MAX_SECOND), seconds between ticks (CHECK_INTERVAL),
        /// and seconds before the first tick (LAUNCH_DELAY).
        /// </summary>
        private int MAX_SECOND = 10;
        private int CHECK_INTERVAL = 60;
        private int LAUNCH_DELAY = 40;
        
        //receiveText
        public string receiveSBrameroText = "Start to check sBramero";
        /// <summary>
        /// Holds the most recent status line. Every callback overwrites it before logging it and
        /// passing it to watcher.AddMessage.
        /// </summary>
        public string statesMessage = "";

        /// <summary>
        /// Each setting is read and checked before the next one, so if XMLSettings throws, the
        /// settings read earlier stay applied and the later ones keep their field defaults. For
        /// example, launch_delay=1 or 0 falls back to 40.
        /// </summary>
        public CheckSBrameroStatus(WatcherForm w)
        {
            try
            {
                watcher = w;

                LAUNCH_DELAY = XMLSettings.readInt("launch_delay");
                if (LAUNCH_DELAY <= 1)
                    LAUNCH_DELAY = 40;

                CHECK_INTERVAL = XMLSettings.readInt("check_status_interval");
                if (CHECK_INTERVAL <= 1)
                    CHECK_INTERVAL = 60;

                NUM_CHECKS_BEFORE_KILL_PLAYER = XMLSettings.readInt("num_checks_before_kill_player");
                if (NUM_CHECKS_BEFORE_KILL_PLAYER <= 1)
                    NUM_CHECKS_BEFORE_KILL_PLAYER = 10;

                NUM_CHECKS_BEFORE_REBOOT = XMLSettings.readInt("num_checks_before_reboot");
                if (NUM_CHECKS_BEFORE_REBOOT <= 1)
                    NUM_CHECKS_BEFORE_REBOOT = 3;

                MAX_SECOND = XMLSettings.readInt("check_waiting_interval");
                if (MAX_SECOND <= 1)
                    MAX_SECOND = 10;
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]CheckSBrameroStatus error: " + ex.Message);
            }
        }

        #region timer function
        /// <summary>
        /// Converts the settings to milliseconds: the defaults of 40 and 60 give a first tick after
        /// 40000 ms, then one every 60000 ms. Callbacks run on thread-pool threads, and the status
        /// line is posted to the form.
        /// </summary>
        public void startTimer()
        {   
            //the delay before the first check
            long launchDelayMilliSec = LAUNCH_DELAY * 1000;
    
            //the number of milliseconds between invocations of callback
            long intervalMilliSec = CHECK_INTERVAL * 1000;

            TimerCallback callback = new TimerCallback(checkSBrameroCallBack);
            checkTimer = new Timer(callback, null, launchDelayMilliSec, intervalMilliSec);
            statesMessage = "WATCHER checkTimer starting: launch_delay=" + LAUNCH_DELAY + ", check_status_interval=" + CHECK_INTERVAL + ", num_checks_before_kill_player=" + NUM_CHECKS_BEFORE_KILL_PLAYER + ", num_checks_before_reboot=" + NUM_CHECKS_BEFORE_REBOOT + ", check_waiting_interval=" + MAX_SECOND + ".";
            Logger.watcher ("[Watcher]" + statesMessage);
            watcher.AddMessage(statesMessage);
        }

        /// <summary>
        /// WatcherForm calls this when a reply or close notice arrives. It disposes the timeout so
        /// no miss is counted for this probe, stops the probe thread if it is still there, and
        /// zeroes both counters, so one reply wipes out any run of misses or failed starts.
        /// </summary>
        public void getSBrameroResponse()
        {
            try 
	        {	        
                //cancel the counter
                if (checkThreadTimer != null)
                {
                    checkThreadTimer.Dispose();
                    checkThreadTimer = null;
                }

                //and abort the thread
                if (sBrameroThread != null)
                {
                    sBrameroThread.Abort();
                    sBrameroThread = null;
                }

                errorResponseSBrameroIndex = 0;
                errorRunSBrameroIndex = 0;
	        }
	        catch (Exception ex)
	        {
                Logger.watcher("[Watcher]getSBrameroResponse error: " + ex.Message);
	        }
        }

        /// <summary>
        /// Fires once, MAX_SECOND after a probe starts. receiveSBrameroText was cleared before the
        /// probe, so it is still empty here only if no reply arrived.
        /// </summary>
        private void checkThreadCallBack(Object sender)
        {
            try 
	        {	        
                // The timeout is one-shot, so it is disposed here, and setting it to null marks
                // that no probe is pending.
                if (checkThreadTimer != null)
                {
                    checkThreadTimer.Dispose();
                    checkThreadTimer = null;
                }

                // Stops the probe thread if it is still blocked sending the message.
                if (sBrameroThread != null)
                {
                    sBrameroThread.Abort();
                    sBrameroThread = null;
                }

                // This decides on receiveSBrameroText, which the probe cleared. With the default
                // threshold of 10, the tenth miss in a row raises the count to 10 and triggers the
                // kill below.
                checkStatus();
                // After a successful kill the miss count is reset, and the next tick sees the
                // player not running and restarts it. After a failed kill the count drops just
                // below the threshold, so the next probe without a reply tries the kill again.
                if (errorResponseSBrameroIndex >= NUM_CHECKS_BEFORE_KILL_PLAYER)
                {
                    if (AppUtil.stopApp("sBramero"))
                    {
                        statesMessage = "sBramero is killed";
                        errorResponseSBrameroIndex = 0;
                        Logger.watcher ("[Watcher]checkThreadCallBack " + statesMessage);
                        watcher.AddMessage(statesMessage);
                    }
                    else
                    {
                        statesMessage = "Cannot kill sBramero";
                        Logger.watcher ("[Watcher]checkThreadCallBack " + statesMessage);
                        watcher.AddMessage(statesMessage);

                        // Each failed kill also counts toward the reboot threshold.
                        errorRunSBrameroIndex++;
                        errorResponseSBrameroIndex = NUM_CHECKS_BEFORE_KILL_PLAYER - 1;
                        // With the default of 3, three failed kills restart the system, or fewer
                        // if ticks have also found sBramero not running.
                        if (errorRunSBrameroIndex >= NUM_CHECKS_BEFORE_REBOOT)
                        {
                            statesMessage = "sBramero cannot be started after " + NUM_CHECKS_BEFORE_REBOOT + " tries, reboot system ...";
                            Logger.watcher ("[Watcher]checkThreadCallBack " + statesMessage);
                            watcher.AddMessage(statesMessage);

                            SystemUtil.restart();
                        }
                    }
                }
	        }
	        catch (Exception ex)
	        {
                Logger.watcher("[Watcher]CheckThreadCallBack error: " + ex.Message);
	        }
        }

        /// <summary>
        /// Periodic tick. It either handles a stopped sBramero or starts a probe whose result
        /// checkThreadCallBack judges MAX_SECOND seconds later.
        /// </summary>
        private void checkSBrameroCallBack(Object stateInfo)
        {
            try
            {
                if (!AppUtil.isAppRunning ("sBramero"))
                {
                    // With the default of 3, the first two ticks that find sBramero stopped try to
                    // start it, and a third one reboots instead.
                    errorRunSBrameroIndex++;
                    if (errorRunSBrameroIndex >= NUM_CHECKS_BEFORE_REBOOT)
                    {
                        statesMessage = "sBramero cannot be started after " + NUM_CHECKS_BEFORE_REBOOT + " tries, reboot system ...";
                        Logger.watcher ("[Watcher]checkSBramero: " + statesMessage);
                        watcher.AddMessage(statesMessage);

                        SystemUtil.restart();
                    }
                    else
                    {
                        // The path is built by plain concatenation, so GetAppPath's result must
                        // end with a path separator.
                        string sbrameroPath = AppUtil.GetAppPath() + "sBramero.exe";
                            
                        if (!File.Exists (sbrameroPath))
                        {
                            statesMessage = "File sBramero.exe does not exist!";
                            Logger.watcher ("[Watcher]checkSBramero: " + statesMessage);
                            watcher.AddMessage(statesMessage);
                            // A missing executable resets the counter, so it never leads to a
                            // reboot. The message repeats on every tick until the file appears.
                            errorRunSBrameroIndex = 0;
                            return;
                        }

                        statesMessage = "sBramero not running, start sBramero ... " + errorRunSBrameroIndex;
                        Logger.watcher ("[Watcher]checkSBramero " + statesMessage);
                        watcher.AddMessage(statesMessage);
                        AppUtil.startApp(sbrameroPath);
                    }
                }
                else
                {
                    // A probe is sent only while the miss count is below the kill threshold.
                    if (errorResponseSBrameroIndex < NUM_CHECKS_BEFORE_KILL_PLAYER)
                    {
                        //update state UI
                        watcher.AddMessage("empty");

                        statesMessage = "Start to check sBramero status"+'\n';
                        watcher.AddMessage(statesMessage);

                        // Cleared before the probe starts so that text from an earlier reply
                        // cannot count as an answer to this one.
                        receiveSBrameroText = "";
                        sBrameroThread = new System.Threading.Thread(new ThreadStart(sBrameroRun));
                        sBrameroThread.Start();

                        // The period of -1 makes the timer fire once. With the default of 10,
                        // checkThreadCallBack runs 10000 ms after the probe starts.
                        checkThreadTimer = new Timer(checkThreadCallBack, null, MAX_SECOND * 1000, -1);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]checkSBrameroCallBack error: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// A null or empty reply counts as a miss. The ordinal only shapes the message text: the
        /// 1st, 2nd and 3rd misses have their own wording, the fourth gives "4th check ...", and
        /// the count that reaches the threshold says sBramero will be killed.
        /// </summary>
        private void checkStatus()
        {
            try
            {
                if (receiveSBrameroText == null || receiveSBrameroText == "")
                {
                    errorResponseSBrameroIndex++;

                    if (errorResponseSBrameroIndex >= NUM_CHECKS_BEFORE_KILL_PLAYER)
                    {
                        statesMessage = errorResponseSBrameroIndex + "th check, no response, will kill sBramero";
                    }
                    else
                    {
                        if (errorResponseSBrameroIndex == 1)
                            statesMessage = "1st check, no response, will check again";
                        else if (errorResponseSBrameroIndex == 2)
                            statesMessage = "2nd check, no response, will check again";
                        else if (errorResponseSBrameroIndex == 3)
                            statesMessage = "3rd check, no response, will check again";
                        else
                            statesMessage = errorResponseSBrameroIndex + "th check, no response, will check again";
                    }

                    watcher.AddMessage(statesMessage);
                    Logger.watcher("[Watcher]sBramero.exe: " + statesMessage);
                }
                else
                {
                    // Any non-empty reply text clears both counters.
                    errorResponseSBrameroIndex = 0;
                    errorRunSBrameroIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]checkStatus error: " + ex.Message);
            }
        }

        #region checking sBramero thread
        /// <summary>
        /// Runs on its own thread so the tick callback is not held up by the send. The reply is
        /// expected as a WM_COPYDATA "sBramero|check|text" message handled by WatcherForm.
        /// </summary>
        private void sBrameroRun()
        {
            try
            {
                // If the window cannot be reached, the reply text is forced empty, so the timeout
                // counts a miss.
                if (!AppUtil.sendFormMessage("sBramero", "watcher|check"))
                {
                    //if could not find this form
                    receiveSBrameroText = "";  //to indicate sBramero could not find

                    statesMessage = "sBramero Window can not be found";
                    watcher.AddMessage(statesMessage);
                    Logger.watcher ("[Watcher]" + statesMessage);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion


        #region IDisposable
        /// <summary>
        /// The periodic timer is stopped first so that no new probe starts while the pending one is
        /// torn down.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (checkTimer != null)
                {
                    checkTimer.Dispose();
                    checkTimer = null;
                }

                if (sBrameroThread != null)
                {
                    sBrameroThread.Abort();
                    sBrameroThread = null;
                }

                if (checkThreadTimer != null)
                {
                    checkThreadTimer.Dispose();
                    checkThreadTimer = null;
                }
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]Dispose error: " + ex.Message);
            }
        }
        #endregion
    }
}
