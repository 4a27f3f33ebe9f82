/*
 * Holds the per-player settings record, with every value kept as a string exactly as received, and
 * renders it as one field element. The constructor, the properties and toXMLString all work on the
 * same private fields, so a value set through a property appears in the next rendered string.
 * Nothing converts or validates the values, so flags, times and the timeout interval stay in their
 * source text form.
 */
using System;

namespace com.bramero.objects
{
	/// <summary>
	/// DataObject of equipment
	/// </summary>
	public class PlayerConfigInfor
	{
		private String _id;
		private String _video_mode;
		private String _top_most;
		private String _power_off;
		private String _external_scroller;
        private String _show_cursor;
		private String _interactive;
		private String _event_layer_timeout_interval;
		private String _rs232_type;
		private String _rs232_port;
        private String _player_start_time;
        private String _player_stop_time;
        private String _daily_schedule;

        /// <summary>
        /// These two fields lack the underscore prefix, which is why the constructor assigns them
        /// through this.
        /// </summary>
        private String internetAccess;
        private String internetUrl;

		/// <summary>
		/// Argument order differs from field order: external_scroller comes before power_off,
		/// rs232_type before rs232_port, and show_cursor, internetAccess and internetUrl come last.
		/// Positional callers must match this list rather than the property order.
		/// </summary>
		public PlayerConfigInfor(String id, String video_mode,String top_most, String external_scroller, String power_off, String interactive,String event_layer_timeout_interval,String rs232_type,String rs232_port,String player_start_time,String player_stop_time,String daily_schedule,String show_cursor,String internetAccess,String internetUrl)
		{
			_id = id;
			_video_mode = video_mode;
			_top_most = top_most;
			_external_scroller = external_scroller;
			_power_off = power_off;
			_interactive =interactive ;
			_event_layer_timeout_interval = event_layer_timeout_interval ;
			_rs232_port =rs232_port ;
			_rs232_type =rs232_type ;
            _daily_schedule = daily_schedule;
			_player_start_time = player_start_time;
			_player_stop_time = player_stop_time;
            _show_cursor = show_cursor;
            this.internetAccess = internetAccess;
            this.internetUrl = internetUrl;
		}

		public String PlayerID
		{
			set { _id = value; }
			get { return _id; }
		}

        public String VideoMode
        {
            set { _video_mode = value; }
            get { return _video_mode; }
        }


        public String TopMost
        {
            set { _top_most = value; }
            get { return _top_most; }
        }

        public String ExternalScroller
        {
            set { _external_scroller = value; }
            get { return _external_scroller; }
        }

        public String Interactive
        {
            set { _interactive = value; }
            get { return _interactive; }
        }

        /// <summary>
        /// Exposes the event layer timeout interval under a shorter name; the XML attribute keeps
        /// the longer event_layer_timeout_interval.
        /// </summary>
        public String InteractiveTimeout
        {
            set { _event_layer_timeout_interval = value; }
            get { return _event_layer_timeout_interval; }
        }

		public String PowerOff
		{
			set { _power_off = value; }
			get { return _power_off; }
		}

		public String RS232Port
		{
			set { _rs232_port = value; }
			get { return _rs232_port; }
		}

		public String RS232Type
		{
			set { _rs232_type = value; }
			get { return _rs232_type; }
		}

		public String StartTime
		{
			set { _player_start_time= value; }
			get { return _player_start_time; }
		}
       
		public String StopTime
		{
			set { _player_stop_time = value; }
			get { return _player_stop_time; }
		}

        public String DailySchedule
		{
			set { _daily_schedule = value; }
			get { return _daily_schedule; }
		}


        public String ShowCursor
        {
            set { _show_cursor = value; }
            get { return _show_cursor; }
        }

        public String InternetAccess
        {
            get { return internetAccess; }
            set { internetAccess = value; }
        }

        public String InternetURL
        {
            get { return internetUrl; }
            set { internetUrl = value; }
        }

		/// <summary>
		/// Some attributes are read through properties and others straight from the fields; both
		/// reach the same storage, so the output is identical either way. The serial settings are
		/// written as rs232Type and rs232Port, unlike the underscore style of the other attribute
		/// names, and a null value gives an empty attribute.
		/// </summary>
		public String toXMLString() 
		{
            return "<field id=\""+PlayerID+"\" video_mode=\"" + VideoMode + "\" top_most=\"" + TopMost + "\" external_scroller=\"" + ExternalScroller + "\" interactive=\"" + _interactive + "\" event_layer_timeout_interval=\"" +_event_layer_timeout_interval + "\" rs232Type=\"" + _rs232_type + "\" rs232Port=\"" + _rs232_port +  "\" power_off=\"" + PowerOff + "\" player_start_time=\"" + _player_start_time + "\" player_stop_time=\"" +_player_stop_time + "\" daily_schedule=\"" +_daily_schedule+"\" show_cursor=\"" +_show_cursor+"\" internet_access=\"" +internetAccess+"\" internet_url=\"" +internetUrl+"\"/>";

		}

       
	}
}
