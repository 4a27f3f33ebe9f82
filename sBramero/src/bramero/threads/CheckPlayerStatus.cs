/*
 * Runs a watchdog over the VallaRen process. startTimer schedules CheckPlayerCallBack one second
 * after the call and then every CHECK_INTERVAL seconds. Each tick either restarts a missing
 * VallaRen, or sends a check message on a new thread and arms a second timer that fires
 * CheckThreadCallBack MAX_SECOND seconds later. That callback tears down the probe, lets
 * CheckStatus count an empty receivePlayerText as a missed reply, and kills VallaRen or restarts
 * the computer once a count reaches its threshold. getPlayerResponse cancels a pending verdict and
 * zeroes both counters.
 */
using System;
using System.Threading;
using System.IO;

using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.threads
{
	public class CheckPlayerStatus :IDisposable
	{
		/// <summary>
		/// Main periodic timer; checkThreadTimer and playerThread exist only while a probe is
		/// pending.
		/// </summary>
		private Timer checkTimer = null;
        private Timer checkThreadTimer = null;
        private Thread playerThread = null;
		
		/// <summary>
		/// Consecutive probes with no reply, compared against NUM_CHECKS_BEFORE_KILL_PLAYER.
		/// </summary>
		public int errorResponsePlayerIndex=0;
        /// <summary>
        /// Consecutive ticks that found VallaRen not running, compared against
        /// NUM_CHECKS_BEFORE_REBOOT.
        /// </summary>
        public int errorRunPlayerIndex = 0;
		public String receivePlayerText="Start to check player";
		public String statesMessage="";

		/// <summary>
		/// Initializers are the defaults if reading settings throws; fields assigned before the
		/// throw keep their read values.
		/// </summary>
		private int NUM_CHECKS_BEFORE_KILL_PLAYER = 10;
        private int NUM_CHECKS_BEFORE_REBOOT = 3;
		private int MAX_SECOND = 10;
		private int CHECK_INTERVAL= 60;

        private com.bramero.forms.sBramero _start_form;

        public CheckPlayerStatus(com.bramero.forms.sBramero start_form)
        {
            try
            {
                _start_form = start_form;
                CHECK_INTERVAL = XMLSettings.readInt("check_status_interval");
                // A setting of 1 or less, including 1 itself, falls back to the default.
                if (CHECK_INTERVAL <= 1)
                {
                    CHECK_INTERVAL = 60;
                }

                NUM_CHECKS_BEFORE_KILL_PLAYER = XMLSettings.readInt("num_checks_before_kill_player");
                if (NUM_CHECKS_BEFORE_KILL_PLAYER <= 1)
                {
                    NUM_CHECKS_BEFORE_KILL_PLAYER = 10;
                }

                NUM_CHECKS_BEFORE_REBOOT = XMLSettings.readInt("num_checks_before_reboot");
                if (NUM_CHECKS_BEFORE_REBOOT <= 1)
                {
                    NUM_CHECKS_BEFORE_REBOOT = 3;
                }

                MAX_SECOND = XMLSettings.readInt("check_waiting_interval");
                if (MAX_SECOND <= 1)
                {
                    MAX_SECOND = 10;
                }

            }
            catch (Exception e)
            {
                Logger.playStatus("Get config value error! " + e.Message);
            }
        }

		//check VallaRen
		public void startTimer()
		{
			long delay = 1000;
			// For example, 60 seconds gives a period of 60000 ms.
			long interval = CHECK_INTERVAL * 1000;
            TimerCallback checkCallback = new TimerCallback(CheckPlayerCallBack);

            checkTimer = new Timer(checkCallback, null, delay, interval);

			statesMessage = "Bramero Player checkTimer starting: check_status_interval="
			                + CHECK_INTERVAL + ", num_checks_before_kill_player="
							+ NUM_CHECKS_BEFORE_KILL_PLAYER
			                + ", num_checks_before_reboot="+NUM_CHECKS_BEFORE_REBOOT
							+ ", Waiting Interval="+ MAX_SECOND +".";
			Logger.playStatus("[PlayerStatus]" + statesMessage);
		}

		/// <summary>
		/// Zeroing the counters and disposing checkThreadTimer means the pending
		/// CheckThreadCallBack never runs for this probe.
		/// </summary>
		public void getPlayerResponse()
		{
			try
			{
				if (checkThreadTimer != null)
				{
					checkThreadTimer.Dispose();
					checkThreadTimer = null;
				}
				if (playerThread != null)
				{
					playerThread.Abort();
					playerThread = null;
				}
				errorResponsePlayerIndex = 0;
                errorRunPlayerIndex = 0;
			}
			catch (Exception e)
			{
				Logger.watcher("[PlayerStatus]getPlayerResponse error: " + e.Message);
			}
		}

		/// <summary>
		/// Disposes its own timer first, so although the timer was created with a 1000 ms period it
		/// acts once per probe.
		/// </summary>
		private void CheckThreadCallBack(object sender)
		{
			try
			{
				if (checkThreadTimer != null)
				{
					checkThreadTimer.Dispose();
					checkThreadTimer = null;
				}
				if(playerThread != null)
				{
					playerThread.Abort();
					playerThread = null;
				}
				// CheckStatus updates errorResponsePlayerIndex, which decides the kill below.
				this.CheckStatus();
				if (this.errorResponsePlayerIndex >= this.NUM_CHECKS_BEFORE_KILL_PLAYER)
				{
					if (AppUtil.stopApp("VallaRen"))
					{
						statesMessage = "VallaRen.exe is killed.";
						// Only a successful kill resets the count; after a failed kill the count
						// stays at the threshold.
						errorResponsePlayerIndex = 0;
						Logger.playStatus("[PlayerStatus]" + statesMessage);
					}
					else
					{
						statesMessage = "Cannot kill VallaRen.exe";
						Logger.playStatus("[PlayerStatus]" + statesMessage);
						// errorRunPlayerIndex grows only in CheckPlayerCallBack's not-running
						// branch, so this reboot needs earlier failed restarts as well.
						if (this.errorRunPlayerIndex >= NUM_CHECKS_BEFORE_REBOOT)
						{
							statesMessage = "Start VallaRen error, need to restart computer";
							Logger.playStatus(statesMessage);
							SystemUtil.restart();
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.playStatus("[PlayerStatus]CheckThreadCallBack error! " + e.Message);
			}
		}

		private void CheckPlayerCallBack(Object stateInfo)
		{
			try
			{
                DateTime curr = DateTime.Now;
                TimeSpan span = curr - com.bramero.forms.sBramero.StartTime;
                // BrameroWatcher is only started once an hour has passed since sBramero.StartTime.
                if (span.TotalMinutes >= 60)
                {
                    if (!AppUtil.isAppRunning("BrameroWatcher"))
                    {
                        AppUtil.startApp("BrameroWatcher");
                    }
                }

                bool isPlayerMode = false;
                // In this mode a missing VallaRen is neither counted nor restarted.
                if (AppUtil.isAppRunning("BrameroPublisherLE") || !com.bramero.forms.sBramero.DISPLAY_ON)
                {
                    isPlayerMode = true;
                }

				if (!AppUtil.isAppRunning("VallaRen"))
				{
                    if (isPlayerMode)
                    {
                        return;
                    }
                    this.errorRunPlayerIndex += 1;
                    string appPath = AppUtil.GetAppPath() + "VallaRen.exe";
                    // With the default of 3, the first two ticks that find VallaRen missing start
                    // it, and the third restarts the computer.
                    if (this.errorRunPlayerIndex >= NUM_CHECKS_BEFORE_REBOOT)
                    {
                        statesMessage = "Start VallaRen error, need to restart computer";
                        Logger.playStatus(statesMessage);
                        SystemUtil.restart();
                    }
                    else
                    {
                        if (!File.Exists(appPath))
                        {
                            statesMessage = "File VallaRen.exe does not exist!";
                            Logger.playStatus(statesMessage);
                            // Resetting here means a missing executable never leads to a reboot.
                            this.errorRunPlayerIndex = 0;
                            return;
                        }
                        statesMessage = "VallaRen is not running , start it: " + this.errorRunPlayerIndex;
                        Logger.playStatus(statesMessage);
                        AppUtil.startPlayer(true,appPath);
                    }
                    
				}
				else 
				{
					// Once the count reaches the threshold without a successful kill, no further
					// probe starts until getPlayerResponse or a kill resets it.
					if(this.errorResponsePlayerIndex < NUM_CHECKS_BEFORE_KILL_PLAYER)
					{
						statesMessage = statesMessage + "Start to check player" + '\n';
						// Cleared before the probe so that only text set after this point counts
						// as a reply in CheckStatus.
						receivePlayerText = "";
						playerThread = new Thread(new ThreadStart(this.PlayerRun));
						playerThread.Start();
						// Fires once after MAX_SECOND seconds, for example 10000 ms with the
						// default.
						checkThreadTimer = new Timer(new TimerCallback(CheckThreadCallBack), null, MAX_SECOND*1000,1000);
					}
                    
				}
			}
			catch (Exception e)
			{
				Logger.playStatus("[PlayerStatus]CheckPlayerCallBack error! " + e.Message);
			}
		}
		
		private void CheckStatus()
		{
			try
			{
				// Any non-empty text counts as a reply; the shown code only ever clears this
				// field, so a reply has to set it elsewhere.
				if (receivePlayerText == null || receivePlayerText == "")
				{
					// With the default of 10, the tenth missed reply in a row sets the kill
					// message and triggers the kill in CheckThreadCallBack.
					this.errorResponsePlayerIndex = this.errorResponsePlayerIndex + 1;
					if (this.errorResponsePlayerIndex >= this.NUM_CHECKS_BEFORE_KILL_PLAYER)
					{
						statesMessage = "No response after max check times, need to kill VallaRen";
					}
                    else if (this.errorResponsePlayerIndex == 1)
                    {
                        statesMessage = "No response from after 1st check, will check again";
                    }
                    else if (this.errorResponsePlayerIndex == 2)
                    {
                        statesMessage = "No response from after 2nd check, will check again";
                    }
                    else if (this.errorResponsePlayerIndex == 3)
                    {
                        statesMessage = "No response from after 3rd check, will check again";
                    }
                    else
                    {
                        statesMessage = "No response from after " + this.errorResponsePlayerIndex + "th check, will check again";
                    }
					Logger.playStatus("[PlayerStatus]" + statesMessage);
				}
				else
				{
					// One reply clears both counters, so misses must be consecutive to trigger a
					// kill or a reboot.
					this.errorResponsePlayerIndex = 0;
                    this.errorRunPlayerIndex = 0;
				}
			}
			catch (Exception e)
			{
				Logger.playStatus("[PlayerStatus]CheckStatus error! " + e.Message);
			}
		}

		private void PlayerRun()
		{
			try
			{
				// Sends "sBramero|check" to the window titled "Bramero Player"; a false return
				// clears the text so the probe is counted as a miss.
				if(!AppUtil.sendFormMessage("Bramero Player", "sBramero|check")){
					this.receivePlayerText = "";
					statesMessage = "Bramero Player Window can not be found";
					Logger.playStatus("[PlayerStatus]" + statesMessage);
				}
			}
			catch (Exception){}
		}
		/// <summary>
		/// Stops the main timer first so no new probe is scheduled, then ends any probe in flight.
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
				if (playerThread != null)
				{
					playerThread.Abort();
					playerThread = null;
				}
				if (checkThreadTimer != null)
				{
					checkThreadTimer.Dispose();
					checkThreadTimer = null;
				}
			}
			catch (Exception e)
			{
				Logger.playStatus("[PlayerStatus]Dispose error: " + e.Message);
			}
		}
	}

}
