/*
 * Holds a page's name and an untyped ArrayList of ControlTextInfor name/text pairs.
 * AddControlInfor appends only complete pairs, while the ControlList setter can replace the list
 * or set it to null.
 */
using System.Collections;

namespace com.bramero.objects
{
	public class PageInfor
	{
		private string pageName;
		private ArrayList controlList;
		public PageInfor(string page_name)
		{
			this.pageName = page_name;
			this.controlList = new ArrayList();
		}
		
		public void AddControlInfor(ControlTextInfor ci)
		{
			// Entries missing a name or text are dropped without notice, so the list only gains
			// pairs that have both.
			if(ci == null || string.IsNullOrEmpty(ci.ControlName) || string.IsNullOrEmpty(ci.ControlText))
				return;
			// The ControlList setter may have left the list null, so it is recreated here before
			// adding.
			if(controlList == null)
				controlList = new ArrayList();
			controlList.Add(ci);
		}

		public string PageName {
			get {
				return pageName;
			}
			set {
				pageName = value;
			}
		}

		public ArrayList ControlList {
			get {
				return controlList;
			}
			set {
				controlList = value;
			}
		}
	}
	
	public class ControlTextInfor
	{
		private string controlName;
		private string controlText;
		public ControlTextInfor(string controlName, string controlText)
		{
			this.controlName = controlName;
			this.controlText = controlText;
		}

		public string ControlName {
			get {
				return controlName;
			}
			set {
				controlName = value;
			}
		}

		public string ControlText {
			get {
				return controlText;
			}
			set {
				controlText = value;
			}
		}
	}
}
