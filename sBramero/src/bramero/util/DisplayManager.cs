/*
 * Switches the display and its attached hardware on or off on a timer, using settings read on each
 * tick. A thread-pool timer calls checkDisplay 30 seconds after construction and then every 2
 * minutes. checkDisplay chooses between a fixed display_power value, a per-weekday schedule, and a
 * single start and stop time. The chosen state is applied through setDisplay, which drives the
 * owning sBramero form and its RS232 manager. Times are compared as hhmm integers built from the
 * local clock, so 7:05 PM is 1905.
 */
using System;
using System.Threading;
using com.bramero.logging;
using com.bramero.forms;


namespace com.bramero.util
{
    //used to initiate the threads that will check when to turn on and off the display
    public class DisplayManager
    {
       
       /// <summary>
       /// Held in a field so the timer stays referenced for the manager's lifetime and can be
       /// stopped in Dispose.
       /// </summary>
       Timer timer;
       private sBramero sbramero;

        // Inits a check for every 2 min
        public DisplayManager(sBramero sbramero)
        {   
            Logger.finest("DisplayManager...will check turnOnOffDisplay every 2 minutes");
            this.sbramero = sbramero;
            int interval = 1000 * 120;
            int delay = 1000 * 30;
            // The first check runs after 30 seconds, then every 120 seconds. The callback runs on
            // a thread-pool thread, not the UI thread.
            timer = new Timer(new TimerCallback(checkDisplay), null, delay, interval);
        }

        // Reads and interprets the display power settings every 2 minutes
        public void checkDisplay(Object stateInfo)
        {
            // display_power is compared case-insensitively. off and on force the state, while any
            // other value, or a missing setting treated as empty, hands control to the schedules.
            string contents = XMLSettings.readString("display_power");
            if (contents != null)
                contents = contents.ToLower();
            else
                contents = "";
            if(contents.Equals("off"))
            {
                setDisplay(false);
            }
            else if (contents.Equals("on"))
            {
                setDisplay(true);
            }
            else
            {
               string dailySchedule = XMLSettings.readString("dailySchedule");
               // The daily schedule wins unless it is empty or NONE; only then are playerStartTime
               // and playerStopTime used.
               if(dailySchedule != null && dailySchedule != "" && dailySchedule != "NONE")
               {
            	   doDailySchedule(dailySchedule);
                }
                else
                {
	                int playerStartTime = XMLSettings.readInt("playerStartTime");
	                int playerStopTime = XMLSettings.readInt("playerStopTime");
	                this.doSingleSchedule(playerStartTime, playerStopTime);             			
                }
                     			
            }
            
        }
        
        
        /// <summary>
        /// Expects entries separated by ';', each written as day:segments. The day is a DayOfWeek
        /// number, 0 for Sunday to 6 for Saturday. Segments are either off or comma-separated
        /// start-end hhmm pairs, for example 1:0800-1200,1300-1700. Only the first entry for today
        /// is applied, and if today has no entry nothing changes. Any parse error is caught and
        /// logged, which leaves the display as it was.
        /// </summary>
        public void doDailySchedule(string playerDailySchedule)
        {
        	try 
        	{
		        int day = (int)DateTime.Now.DayOfWeek;//0-6
		        foreach (string onedayschedule in playerDailySchedule.Split(';'))
		        {
		        	string[] timearray = onedayschedule.Split(':');
		        	int dayNo = Int32.Parse(timearray[0]);
		        	if (dayNo != day) continue;
		        	// An all-day off entry switches the display off directly, without going
		        	// through setDisplay.
		        	if(timearray[1] == "off")
		        	{
		        		Logger.info("Turning off display - all day off today");
			            sbramero.setDisplayPower(false);
			            if (!sbramero.RS232_MANAGER.sendActionCommandToAllHardware("display_off"))
			            {
			                sbramero.RS232_MANAGER.sendCommandToAllHardware("power_off");
			            }
			            return;
		        	}
		        	string[] todayTimes = timearray[1].Split(',');
		        	// A single segment uses the single-schedule rules, which allow an overnight
		        	// range. Several segments use the multi-segment check, where a segment matches
		        	// only when start <= now <= end.
		        	if(todayTimes.Length == 1)
		        	{
			       		string[] oneSegment = todayTimes[0].Split('-');
			       		int startTime = Int32.Parse(oneSegment[0]);
			       		int endTime = Int32.Parse(oneSegment[1]);
			       		this.doSingleSchedule(startTime, endTime);      			
		        	}
		        	else
		        	{
		        		//multi time points
		        		int[] startTimes = new int[todayTimes.Length];
		        		int[] endTimes = new int[todayTimes.Length];
		        		for(int i = 0; i < todayTimes.Length; i++)
		        		{
		        			string[] oneSegment = todayTimes[i].Split('-');
		        			startTimes[i] = Int32.Parse(oneSegment[0]);
		        			endTimes[i] = Int32.Parse(oneSegment[1]);
		        		}
		       			this.doMultiSegmentSchedule(startTimes, endTimes); 
		        	}			        	
		        	return;	        		
		        }
            } 
            catch (Exception error) 
            {
            	Logger.severe("[DisplayManager]display check error:" + error.Message);
            }            	
        }
        
        
        public void doMultiSegmentSchedule(int[] startTime, int[] endTime)
        {
            try
            {
            	bool shouldPlay = false;
            	
                int hr = DateTime.Now.Hour;
                int min = DateTime.Now.Minute;
                int nowTime = hr * 100 + min;
                
                for(int i = 0; i < startTime.Length; i++)
                {
                	// An end of 0 is read as 2359, so 1800-0 runs to the end of the day. The
                	// change is written back into the caller's array.
                	if(endTime[i] == 0) endTime[i] = 2359;

                    // The display is on if the current time falls inside any segment, ends
                    // included; for example 1230 matches 1200-1300. Otherwise it is switched off.
                    if (startTime[i] <= nowTime && nowTime <= endTime[i])
                    {
                        shouldPlay = true;
                        break;
                    }
                }
                
                setDisplay(shouldPlay);
            }
            catch (Exception e)
            {
                Logger.severe("[DisplayManager]doMultiSegmentSchedule: " + e.Message);

            }
        }        

		// start and stop times are integers (sUsr enters military times like "1900" for 7PM) ......... this is passed a valid start and stop times
        public void doSingleSchedule(int startTime, int endTime)
        {
            try
            {
                
                bool shouldPlay = true;

                int hr = DateTime.Now.Hour;
                int min = DateTime.Now.Minute;
                
                int nowTime = hr * 100 + min;

                // Same-day range with both ends included: 0900-1700 is on at 1700 and off at 1701.
                if (startTime < endTime)
                {
                    if (startTime <= nowTime && nowTime <= endTime)
                    {
                        shouldPlay = true;
                    }
                    else
                    {
                        shouldPlay = false;
                    }

                }
                else  //so start time is bigger number = later in the day
                {
                    // This branch handles an overnight range and is also taken when start equals
                    // end. With 1900-0600, 2300 and 0500 are on while 1200 is off. With equal
                    // times such as 0900-0900, every minute counts as on.
                    if ( (nowTime < startTime) && (nowTime > endTime))
                    {
                        shouldPlay = false;
                    }
                    else if ((nowTime >= startTime) && (nowTime < 2400))
                    {
                        shouldPlay = true;
                    }
                    else if ((nowTime <= endTime) && (nowTime >= 0))
                    {
                        shouldPlay = true;
                    }
                    else
                    {
                        shouldPlay = false;
                    }
                }

                setDisplay(shouldPlay);
            }
            catch (Exception e)
            {
                Logger.severe("[DisplayManager]doSingleSchedule: " + e.Message);
            }
        }

        /// <summary>
        /// Turning on calls setDisplayPower only when sBramero.DISPLAY_ON is false, but the
        /// hardware commands are sent on every call; turning off always does both. When the
        /// display_on or display_off action command reports failure, the raw power_on or power_off
        /// command is sent instead.
        /// </summary>
        public void setDisplay(bool shouldPlay)
        {
            try
            {
                if (shouldPlay)
                {
                    if (!sBramero.DISPLAY_ON)
                    {
                        Logger.info("Turning on display by schedule");
                        sbramero.setDisplayPower(true);
                    }
                    if (!sbramero.RS232_MANAGER.sendActionCommandToAllHardware("display_on"))
                    {
                        sbramero.RS232_MANAGER.sendCommandToAllHardware("power_on");
                    }
                }
                else
                {
                    Logger.info("Turning off display by schedule");
                    sbramero.setDisplayPower(false);
                    if (!sbramero.RS232_MANAGER.sendActionCommandToAllHardware("display_off"))
                    {
                        sbramero.RS232_MANAGER.sendCommandToAllHardware("power_off");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.severe("[DisplayManager]setDisplay: " + e.Message);
            }
        }
        
        
        /// <summary>
        /// Stops the timer so that no further checks are scheduled.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();

        }
        
    }
}
