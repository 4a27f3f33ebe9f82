/*
 * Drives periodic rule checks over a LayoutManager's shows from a System.Threading.Timer callback.
 * Each tick captures the time into shared fields, then for each eligible show walks its slides
 * through checkRrule, which evaluates the slide's day-and-hour rule. The show is told to update to
 * a slide entering its window, or to delete the current one when its rule or end time rules it
 * out. start must run before any checks; the timer is aligned so that checks fall just before each
 * minute boundary, and Dispose stops it.
 */
using System;
using System.Threading;
using com.bramero.slides;
using com.bramero.logging;

namespace com.bramero.theads
{
    /// <summary>
    /// Timer that checks the recurring-time rules of the shown slides every minute
    /// and updates the shows accordingly.
    /// </summary>
    public class CheckRecurringTime
    {
        /// <summary>
        /// Created by start and released by Dispose; initVariables does nothing while it is null.
        /// </summary>
        private Timer checkTimer = null;

        private LayoutManager layoutManager;
        /// <summary>
        /// Cleared by start and set at the end of the first callback, so the period reset in
        /// initVariables happens on the second callback, not the first.
        /// </summary>
        private bool hasStarted = false;

        private int interval;//second // and repeat every n seconds
        /// <summary>
        /// Shared by checkRrule, checkStartTime and checkEndTime; written by each callback and by
        /// the public checkRrule overload.
        /// </summary>
        private DateTime currentTime;
        private int currentDOW;
        private int currentHR;
        private int currentMIN;
        private int currentSec;

        public CheckRecurringTime(LayoutManager l)
        {
            this.layoutManager = l;
        }

        public void initVariables()
        {
            if (checkTimer != null)
            {
                // Example: started at 12:00:10, interval is 49, so callbacks run at 12:00:10.2 and
                // 12:00:59.2. The second one changes the due time and period to 60 s, giving later
                // checks at 12:01:59.2, 12:02:59.2, and so on.
                if (interval != 60 && hasStarted)
                {
                    interval = 60;
                    long timespan = interval * 1000;
                    this.checkTimer.Change(timespan, timespan); //change interval time

                    Logger.info("[CheckRecurringTime]Reset timer - check recurring time every " + interval + " sec");
                }
            }
        }

        public void start()
        {
            hasStarted = false;

            TimerCallback timerCallback = new TimerCallback(checkRecurringTime);

            DateTime td = DateTime.Now;
            // Started at second 59, the result 0 becomes 60, so callbacks already land near second
            // 59 and no reset is needed later.
            interval = 59 - td.Second; 
            if (interval <= 0)
                interval = 60;
            long dueTime = 200;//first time to call - ms
            long period = interval * 1000; // and repeat every n seconds

            this.checkTimer = new System.Threading.Timer(timerCallback, null, dueTime, period);

            Logger.info("[CheckRecurringTime]Starting timer - check recurring time every " + interval + " sec");
        }

        private void checkRecurringTime(Object stateInfo)
        {
            try
            {
                initVariables();

                hasStarted = true;

                if (layoutManager == null)
                    return;

                currentTime = DateTime.Now;
                // After alignment, checks run near second 59, so from second 57 on the time is
                // moved 3 s forward and counted as the next minute: 06:59:59 becomes 07:00:02,
                // which makes a 0700 start return 1 in checkRrule.
                if (currentTime.Second >= 57)
                {
                    currentTime = currentTime.AddSeconds(3);
                }
                // DayOfWeek numbers Sunday as 0, matching the index of "SU" in checkRrule's day
                // table.
                currentDOW = (int)currentTime.DayOfWeek; //0->6
                currentHR = currentTime.Hour;
                currentMIN = currentTime.Minute;
                currentSec = currentTime.Second;

                //===Check all playing alert layers
                if (layoutManager.AlertLayers != null)
                {
                    // Alert layers are checked only while playing, trigger layers only when
                    // visible with trigger info, and the event layer only when visible; the menu
                    // layer and every non-null regular show are checked whenever present.
                    foreach (SlideShow alertLayer in layoutManager.AlertLayers)
                    {
                        if (alertLayer != null && alertLayer.alertLayerIsPlaying)
                        {
                            checkRecurringTimeOfShow(alertLayer);
                        }
                    }
                }
                //===Check all trigger
                if (layoutManager.TriggerLayers != null && layoutManager.TriggerLayers.Count > 0)
                {
                    foreach (SlideShow triggerLayer in layoutManager.TriggerLayers)
                    {
                        if (triggerLayer != null && triggerLayer.Visible && triggerLayer.currentTriggerInfo != null)
                        {
                            checkRecurringTimeOfShow(triggerLayer);
                        }
                    }
                }

                //===Check all menu layer
                if (layoutManager.menuLayerShow != null)
                {
                    checkRecurringTimeOfShow(layoutManager.menuLayerShow);
                }
                //------- Check Event layer
                if (layoutManager.eventLayerShow != null && layoutManager.eventLayerShow.Visible)
                {
                    checkRecurringTimeOfShow(layoutManager.eventLayerShow);
                }

                //===Check all shows
                if (layoutManager.ShowList != null)
                {
                    foreach (SlideShow show in layoutManager.ShowList)
                    {
                        if (show != null)
                        {
                            checkRecurringTimeOfShow(show);
                        }
                    }
                } 
            }
            catch (Exception e)
            {
                // Each show's check catches its own errors, so this catch only ends the current
                // tick; the timer keeps firing.
                Logger.severe("[CheckRecurringTime]checkRecurringTime : " + e.Message);
            } 
        }

        private void checkRecurringTimeOfShow(SlideShow slideShow)
        {
            try
            {
                if (slideShow == null || slideShow.SlideList == null || slideShow.SlideList.Count == 0)
                {
                    return;
                }

                // Slides are tried in SlideList order, and the first one in its start minute
                // (checkRrule 1) that the show also accepts wins; a slide inside its window but
                // not at its start (0) does not trigger an update.
                bool isValid = false;
                Slide validSlide = null;
                Slide slide;
                foreach (String id in slideShow.SlideList)
                {
                    slide = (Slide)slideShow.AllSlides[id];
                    if (slide == null)
                        continue;
                    try
                    {
                        if (this.checkRrule(slide) > 0)
                        {
                            if (slideShow.isValidSlide(slide, 2000, "", ""))
                            {
                                isValid = true;
                                validSlide = slide;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure for one slide is logged at fine level and the loop moves on to
                        // the next id.
                        Logger.fine("[CheckRecurringTime]checkRecurringTime of slide : " + slide.Name + " " + slide.getID() + ". Error: " + e.Message);
                    }
                }

                // Without a new slide to start, the current slide is dropped when its rule says -1
                // or its end time has passed; a null current slide yields 0 from both checks, so
                // nothing changes.
                if (isValid)
                {
                    slideShow.CheckRecurringTime(CheckRecurring_TimeNeedToUpdate.Update, validSlide.getID());
                }
                else
                {
                    //Check current slide
                    if (this.checkRrule(slideShow.currentSlide) < 0) //Current slide not play : RRULE not right
                    {
                        slideShow.CheckRecurringTime(CheckRecurring_TimeNeedToUpdate.Delete, null); 
                    }
                    else if (checkEndTime(slideShow.currentSlide) < 0) //Current slide not play : expired
                    {
                        slideShow.CheckRecurringTime(CheckRecurring_TimeNeedToUpdate.Delete, null);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.severe("[CheckRecurringTime]checkRecurringTimeOfShow error : " + e.Message);
            }
        }

        #region CHECK RECURRING
        /// <summary>
        /// Returns 1 in the start minute, 0 when showing is allowed (no rule, inside the window, or
        /// unparsable), and -1 when not allowed. Fields are read by position: after an optional
        /// leading FREQ part, the first ';' part after '=' holds day codes, the second holds "start/end".
        /// </summary>
        protected int checkRrule(Slide slide)
        {
            try
            {
                if (slide == null)
                {
                    return 0;
                }
                string daysAndTime = slide.getRrule(); //example->FREQ=WEEKLY;BYDAY=MO,WE,FR;BYHOUR=0700/0900 
                if (daysAndTime == null || daysAndTime.Length == 0) //no restriction
                {
                    return 0;
                }
                bool isActiveDay = false;
                string[] items = daysAndTime.Split(';');
                // For "FREQ=WEEKLY;BYDAY=MO,WE,FR;BYHOUR=0700/0900", first is 1, day becomes
                // ["BYDAY","MO,WE,FR"] and time becomes ["BYHOUR","0700/0900"]. Without the FREQ
                // part, the day and time parts are read from positions 0 and 1; too few parts
                // throw and the catch returns 0.
                int first = items[0].Trim().ToUpper().StartsWith("FREQ") ? 1 : 0;
                string[] day = items[first].Split('=');
                string[] time = items[first + 1].Split('=');

                //WEDNESDAY measured in Days since Sunday using this enum. 
                //SUN==0 
                //ByDAY=>  SU	“Sunday”, MO............SA	“Saturday” 
                string[] dayOfWeek = day[1].Split(',');
                string[] activeTime = time[1].Split('/');
                
                //format of ByDAY:   FREQ=WEEKLY;BYDAY=MO,WE,FR;BYHOUR=0700/0900 
                //                   FREQ=WEEKLY;BYDAY=MO,WE,FR;BYHOUR=XXMI/XXMI
                string[] strDOW = new string[] {"SU","MO","TU","WE","TH","FR","SA"};
                for (int i = 0; i < dayOfWeek.Length; i++)
                {
                    // Contains matches the day code anywhere in an upper-cased entry; on a
                    // Wednesday currentDOW is 3 and "WE" is sought.
                    if (dayOfWeek[i].ToUpper().Contains(strDOW[this.currentDOW]))
                    {
                        isActiveDay = true;
                        break;
                    }
                }
                if (!isActiveDay)
                    return -1;

                //Now is active day -> check time
                int activeHourStart = 0;
                int activeHourEnd = 0;
                int currentTime = 0;
                // In the XX form only minutes are compared, so the window repeats every hour:
                // "XX15/XX45" gives start 15 and end 45 against the current minute.
                if (activeTime[0].StartsWith("XX") || activeTime[1].StartsWith("XX"))//Format: BYHOUR=XXMI/XXMI
                {
                    currentTime = currentMIN;
                    activeHourStart = int.Parse(activeTime[0].Substring(2, 2));//minute
                    activeHourEnd = int.Parse(activeTime[1].Substring(2, 2));
                }
                else
                {
                    // HHMM as a number: 14:05 becomes 1405, compared with e.g. "0700" parsed as
                    // 700.
                    currentTime = this.currentHR * 100 + this.currentMIN;
                    activeHourStart = int.Parse(activeTime[0]);
                    activeHourEnd = int.Parse(activeTime[1]);
                }

                //Hour format like:  BYHOUR=0700/0900
                //--------------------------------------------
                if (activeHourStart == activeHourEnd)
                    return 0;

                // Start is tested before end, so the start minute always returns 1 and the end
                // minute always -1, in wrapping windows too; an equal start and end, tested just
                // above, allows every minute of an active day.
                if (activeHourStart == currentTime)
                {
                    return 1; //Need to update - download         	
                }
                else if (currentTime == activeHourEnd)
                {
                    return -1; //Not active								
                }
                else if (activeHourStart < activeHourEnd)
                {
                    // Same-day window 0700/0900: 0830 gives 0, 0900 and 0659 give -1, and 0700 was
                    // already caught as 1.
                    if (activeHourStart < currentTime && currentTime < activeHourEnd)
                    {
                        return 0; //can show				
                    }
                    else
                    {
                        return -1; //Not active							
                    }
                }
                else 
                {
                    // Window across midnight, e.g. 2200/0700: 1200 lies between end and start and
                    // gives -1, while 2330 (after start) and 0600 (before end) give 0.
                    if (currentTime < activeHourStart && currentTime > activeHourEnd)
                    {
                        return -1; //Not active
                    }						
                    //active time: 22.00->07.00
                    //current time: 23->23.59  || 0->07.00
                    if (currentTime > activeHourStart)
                        return 0;
                    else if (currentTime < activeHourEnd)
                        return 0;
                    else
                        return -1;
                }
            }
            catch
            {
                // Any parse or index error lets the slide show rather than blocking it.
                return 0;
            }
        }

        /// <summary>
        /// checkRrule at the given time, for a slide show that asks whether a slide may show.
        /// </summary>
        public int checkRrule(Slide slide, DateTime time)
        {
            // Overwrites the shared time fields so checkRrule evaluates the given moment; the
            // timer's next callback sets them again before its own checks.
            currentTime = time;
            currentDOW = (int)time.DayOfWeek;
            currentHR = time.Hour;
            currentMIN = time.Minute;
            currentSec = time.Second;
            return checkRrule(slide);
        }

        private int checkStartTime(Slide slide)
        {
            try
            {
                if (slide == null)
                {
                    return 0;
                }
                DateTime start = slide.getStartTime();
                // Returns 1 when the current time falls in the same minute as the slide's start
                // time and -1 otherwise.
                if (this.currentTime.Year == start.Year && this.currentTime.Month == start.Month && this.currentTime.Day == start.Day &&
                    this.currentTime.Hour == start.Hour && this.currentTime.Minute == start.Minute)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            catch
            {
                return 0;
            }
        }

        private int checkEndTime(Slide slide)
        {
            try
            {
                if (slide == null)
                {
                    return 0;
                }
                // At or after the end time counts as expired: with an end of 18:00:00, a check at
                // 17:59:59 is moved to 18:00:02 and returns -1.
                if (this.currentTime.CompareTo(slide.getEndTime()) >= 0)
                {
                    return -1;
                }
                return 1;
            }
            catch
            {
                return 0;
            }
        }
        #endregion

        public void Dispose()
        {
            try 
            {
                if (checkTimer != null)
                {
                    // After Dispose no new callbacks are scheduled, though one already running may
                    // still finish.
                    checkTimer.Dispose();
                    checkTimer = null;
                }
            }
            catch(Exception e)
            {
                Logger.fine("[CheckRecurringTime]Dispose : " + e.Message);
            }
        }
    }
}
