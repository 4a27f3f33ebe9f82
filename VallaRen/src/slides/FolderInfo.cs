namespace com.bramero.slides
{
	/// <summary>
	/// One folder of a media folder list, with the play mode its files are played in.
	/// </summary>
	public class FolderInfo
	{
		private string folderPath;
		private string playMode;

		public FolderInfo(string folderPath, string playMode)
		{
			this.folderPath = folderPath;
			this.playMode = playMode;
		}

		public string FolderPath
		{
			get { return folderPath; }
		}

		public string PlayMode
		{
			get { return playMode; }
		}
	}
}
