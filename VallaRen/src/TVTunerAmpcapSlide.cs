/*
 * Shows live TV or a video input by launching an external tuner program through the slide show,
 * and restarts that program whenever the channel has to change. The constructor turns the slide's
 * fields into numeric program arguments and a 24-entry hourly channel table. For tuner inputs,
 * play() picks the current hour's channel and arms a timer set to fire five seconds past each
 * hour. Composite and S-Video inputs start at once with no schedule. Channel changes go through
 * setChannel, which stops the program and relaunches it through a 5-second start timer, so init()
 * must create that timer before play() runs.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using com.bramero.util;
using com.bramero.check.util;
using com.bramero.logging;
using com.bramero.xmlparser;
using System.Xml;
using com.bramero.player;


namespace com.bramero
{
    namespace slides
    {
        public class TVTunerAmpcapSlide:Slide
        {
            /// <summary>
            /// True from a successful startTV until the next stopTV. setChannel launches the
            /// program whenever this is false, even if the channel is unchanged.
            /// </summary>
            private bool hasStarted = false;
            private int channel;
            private int tunerInput = 1; //Antenna
            private int videoInput = 1; //TVTuner
            /// <summary>
            /// Code 0 to 3 taken from the graph_mode field. startTV passes it as the last argument.
            /// </summary>
            private int graph_mode = 1;
            private int sound = 0;
            private string graph_mode_str = null;
	        private int close_caption = 0;
	        private string inputType = "Antenna";

            private string brameroTVName = "BrameroTVTuner";
            /// <summary>
            /// Channel for each hour of the day, indexed 0 to 23.
            /// </summary>
            private int[] channelSchedule;
            private Timer channelTimer;
            private Timer startTimer;
            /// <summary>
            /// Set by play and cleared by startTV. It tells setChannel to skip stopping the program
            /// before the first launch.
            /// </summary>
            private bool firstStartTV = true;

            public TVTunerAmpcapSlide(XmlElement config, int w, int h, Player player, SlideShow ss, string BrameroTVTunerExe)
                : base(config, w, h, player, ss)
            {
                brameroTVName = BrameroTVTunerExe;
                // Sound is on only for the exact value "true".
                if ((string)fields["sound"] == "true")
                {
                    sound = 1;
                }

                // channel is parsed before the schedule loop because it is the fallback for every
                // hour left empty or unparsable.
                String temp = (string)fields["channel"];
                if (temp != null && temp.Length > 0)
                {
                    channel = int.Parse(temp);
                }

                String temp2 = (string)fields["input_type"];
                if (temp2 != null && temp2.Length > 0)
                {
                    inputType = temp2;
                    // Cable and Antenna differ only in tunerInput. Composite and SVideo change
                    // only videoInput. An unknown type keeps the Antenna defaults.
                    if (inputType.Equals("Cable"))
                    {
                        tunerInput = 0;
                        videoInput = 1;
                    }
                    else if (inputType.Equals("Antenna"))
                    {
                        tunerInput = 1;
                        videoInput = 1;
                    }
                    else if (inputType.Equals("Composite"))
                    {
                        videoInput = 2;
                    }
                    else if (inputType.Equals("SVideo"))
                    {
                        videoInput = 3;
                    }
                }

                graph_mode_str = (string)fields["graph_mode"];
                // Unrecognized values keep mode 1 with captions off. The _cc variants turn
                // captions on for modes 2 and 3.
                if (graph_mode_str != null)
                {
                    graph_mode_str = graph_mode_str.Trim().ToLower();
                    if (graph_mode_str == "basic")
                    {
                        close_caption = 0;
                        graph_mode = 0;
                    }
                    else if (graph_mode_str == "smart_tee")
                    {
                        close_caption = 0;
                        graph_mode = 1;
                    }
                    else if (graph_mode_str == "vmr9")
                    {
                        close_caption = 0;
                        graph_mode = 2;
                    }
                    else if (graph_mode_str == "vmr9_cc")
                    {
                        close_caption = 1;
                        graph_mode = 2;
                    }
                    else if (graph_mode_str == "overlay_mixer")
                    {
                        close_caption = 0;
                        graph_mode = 3;
                    }
                    else if (graph_mode_str == "overlay_mixer_cc")
                    {
                        close_caption = 1;
                        graph_mode = 3;
                    }
                }

                channelSchedule = new int[24];
                // Each hour reads a field named hourHH00, so i = 7 reads hour0700.
                for (int i = 0; i < 24; ++i)
                {
                    string hour = "" + i;
                    if (hour.Length == 1)
                    {
                        hour = "0" + hour;
                    }
                    hour = "hour" + hour + "00";

                    temp = (string)fields[hour];
                    if (temp != null && temp.Length > 0)
                    {
                        try
                        {
                            channelSchedule[i] = int.Parse(temp);
                        }
                        catch (Exception e)
                        {
                            channelSchedule[i] = channel;
                            Logger.severe("[TVTunerSlide]ERROR: " + e.Message);
                        }
                    }
                    else
                    {
                        channelSchedule[i] = channel;
                    }
                }
            }

            private void InitChannelTimer()
            {
                DisposeChannelTimer();

                channelTimer = new Timer();
                // Interval runs to five seconds past the next hour. At 14:37:20 the span is 1 hour
                // minus 37 minutes minus 15 seconds, which is 22:45, so the first tick comes at
                // 15:00:05.
                TimeSpan ts = new TimeSpan(1, -DateTime.Now.Minute, 5 - DateTime.Now.Second);
                channelTimer.Interval = (int)ts.TotalMilliseconds;
                channelTimer.Tick += new EventHandler(channelChannelTimer_Tick);
                channelTimer.Enabled = true;
            }

            private void DisposeChannelTimer()
            {
                if (channelTimer != null)
                {
                    channelTimer.Enabled = false;
                    channelTimer.Dispose();
                    channelTimer = null;
                }
            }

            private void channelChannelTimer_Tick(object sender, EventArgs e)
            {
                channelTimer.Enabled = false;
                // After the first aligned tick the interval becomes one hour, so later ticks keep
                // falling near five seconds past each hour.
                channelTimer.Interval = 3600000;
                findChannel();
                channelTimer.Enabled = true;
            }

            /// <summary>
            /// Created disabled. setChannel enables it to delay a launch by 5 seconds.
            /// </summary>
            private void InitStartTimer()
            {
                DisposeStartTimer();
                startTimer = new Timer();
                startTimer.Enabled = false;
                startTimer.Interval = 5000;
                startTimer.Tick += new EventHandler(channelStartTimer_Tick);
            }

            private void DisposeStartTimer()
            {
                if (startTimer != null)
                {
                    startTimer.Enabled = false;
                    startTimer.Dispose();
                    startTimer = null;
                }
            }

            private void channelStartTimer_Tick(object sender, EventArgs e)
            {
                // Disables itself first, so each enabling yields exactly one delayed launch.
                startTimer.Enabled = false;
                startTV();
            }

            override protected void init()
            {
                InitStartTimer();
            }

            override protected bool play()
            {
                try
                {
                    firstStartTV = true;
                 
                    // videoInput 0 or 1 means a tuner input that follows the channel schedule.
                    // Values 2 and 3 are direct video inputs with no channel.
                    if (videoInput < 2)
                    {
                        findChannel();
                        InitChannelTimer();
                    }
                    else
                    {
                        startTV();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.throwing(e);
                    return false;
                }
            }

            override protected void stop()
            {
                // Both timers are disposed before the program is stopped, so no pending tick can
                // launch it again.
                DisposeChannelTimer();
                DisposeStartTimer();
                stopTV();
            }

            override protected string pause()
            {
                return null;
            }

            public bool startTV()
            {
                String param;
                try
                {
                    {
                        firstStartTV = false;
                        // Arguments are space separated in a fixed order. Cable on channel 5 with
                        // sound on and vmr9_cc gives "1 0 5 1 1 2".
                        param = "" + videoInput + " " + tunerInput + " " + channel + " " + sound + " " + close_caption + " " + graph_mode;
                        Logger.fine("[TVTunerampcapSlide]args=" + param);

                        ArrayList buf = new ArrayList();
                        buf.Add(brameroTVName);
                        buf.Add(param);

                        slideShow.playFile("external_exe", buf);
                        hasStarted = true;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Logger.severe("[TVTunerampcapSlide]startTV error: " + e.Message);
                    return false;
                }
            }

            public bool stopTV()
            {
                try
                {
                    // hasStarted is cleared before the stop is attempted, so even after a failed
                    // stop a later setChannel call will try to launch again.
                    hasStarted = false;
                    slideShow.stopFile("external_exe");
                    Logger.fine("[TVTunerampcapSlide]stopTV is done.");
                    return true;
                }
                catch (Exception e)
                {
                    Logger.severe("[TVTunerAmCapSlide]stopTV error: " + e.Message);
                    return false;
                }
            }

            private void findChannel()
            {
                DateTime dt = DateTime.Now;
                // In the last minute of an hour, the next hour's entry is already used. At 23:59,
                // AddHours rolls over to hour 0.
                if (dt.Minute > 58)
                {
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
                    dt = dt.AddHours(1);
                }
                else
                {
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
                }
                setChannel(channelSchedule[dt.Hour]);
            }

            public void setChannel(int currentChannel)
            {
                // Nothing happens when the program is running on the requested channel.
                if (!hasStarted || channel != currentChannel)
                {
                    channel = currentChannel;

                    bool startCheck = false;
                    // On the first start no stop is sent. If AppUtil reports the program still
                    // running, the launch waits for the start timer; otherwise it starts at once.
                    // Later changes stop the program and relaunch it 5 seconds after a successful
                    // stop, and no relaunch is scheduled when the stop fails.
                    if (firstStartTV)
                    {
                        if (AppUtil.isBrameroRunning(brameroTVName))
                        {
                            startTimer.Enabled = true;
                        }
                        else
                        {
                            startCheck = true;
                        }
                    }
                    else
                    {
                        if (stopTV())
                        {
                            startTimer.Enabled = true;
                        }
                    }
                    if (startCheck)
                    {
                        startTV();
                    }
                }
            }
        }
    }
}
