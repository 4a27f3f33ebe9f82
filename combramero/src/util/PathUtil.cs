namespace com.bramero.util
{
	/// <summary>
	/// Relative path fragments are joined by plain concatenation with AppUtil.GetAppPath() and with
	/// each other. Directory entries end in a separator so a file name can follow directly. For
	/// example, GetAppPath() + RS232DirPath + RS232ConfigFile gives ...\rs232\rs232_config.xml. Those
	/// on the player's application export end in '/', which Windows and mono both read. The
	/// fields are static and writable, so reassigning one changes it for every caller.
	/// </summary>
	public class PathUtil
	{
		/// <summary>
		/// All members are static; instances carry no state.
		/// </summary>
		public PathUtil()
		{}
		
		
		//resoucre folder
		public static string ResourcePath = "resources\\";
		public static string PlayerResourcePath = "player_resources/";
		
		public static string ConfigDirPath = "resources\\configs\\";
		public static string SystemApplicationDirPath = "resources\\system_applications\\";
		public static string CustomApplicationDirPath = "resources\\my_applications\\";
		public static string PlayerDirPath = "resources\\players\\";
        public static string LocalPlayerDirPath = "VallaRenLE\\";
		public static string TemplateDirPath = "resources\\templates\\";
		public static string MyTemplateDirPath = "my_templates\\";
		public static string ApplicationInstanceDirPath = "application_instances\\";
		public static string ApplicationTemplateDirPath = "application_templates\\";
		public static string ApplicationLayoutDirPath = "application_layouts\\";
		public static string PlaylistDirPath = "playlists/";
		public static string BasicPlaylistDirPath = "basic_playlist\\";
		public static string LocationDirPath = "locations/";
		public static string PublishDirPath = "publish\\";
		public static string IconDirPath = "icons\\";
		public static string PublishPlaylistDirPath = "publish_playlists\\";

		//file
		public static string MediaDirPath = "MediaAssets/";
		public static string ApplicationConfigFile = "application_config.xml";
		public static string ApplicationExampleConfigFile = "application_example_config.xml";
		public static string LayoutConfigFile = "layout_config.xml";
		public static string LocalPlayerConfigFile = "local_player_config.xml";
		public static string PlayerConfigFile = "player_config.xml";
		public static string BroadcastPlayerConfigFile = "broadcast_player_config.xml";
		public static string LocationConfigFile = "location_config.xml";
		public static string IconConfigFile = "icon_config.xml";
        public static string TemplateConfigFile = "template_config.xml";
        public static string TemplateZoneConfigFile = "template_zone_config.xml";
        public static string UpdateDirPath = "update_zip\\";
        public static string RS232DirPath = "rs232\\";
        public static string RS232ConfigFile = "rs232_config.xml";
        public static string InstallLogFile = "install_log.txt";

		public static string PlayerExportApplicationFolder = "export_application/";
		public static string PublisherImportApplicationFolder = "import_application\\";
		

		
		
	}
}
