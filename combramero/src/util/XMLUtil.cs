using com.bramero.logging;
using System.Xml;
using System.Web;
using System.Net.Sockets;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;
using com.bramero.objects;
using Microsoft.DirectX.AudioVideoPlayback;
using System.Net.Mail;


namespace com.bramero.util
{
	/// <summary>
	/// Helpers that parse XML from strings or files. Every loader clears XmlResolver so no external
	/// DTD or entity is fetched.
	/// </summary>
	public class XMLUtil
	{
		public static XmlDocument loadXMLDoc(string xmlString)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xmlString);
				return doc;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the root element only when it is named "field", otherwise null. Parse errors
		/// also give null.
		/// </summary>
		public static XmlNode readRootNode(string xmlString)
		{
			try
			{
				XmlDocument doc = loadXMLDoc(xmlString);
				if (doc != null)
				{
					XmlNode node = doc.SelectSingleNode("field");
					return node;
				}
				else
				{
					return null;
				}
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Returns the first element whose attribute equals valueStr, or null. Every item in the
		/// list must be an XmlElement, or the cast throws.
		/// </summary>
		public static XmlElement getElementByAttribute(string name, string valueStr, XmlNodeList list)
		{
			for(int i = 0; i < list.Count; i++)
			{
				XmlElement element = (XmlElement)list.Item(i);
				if(element.GetAttribute(name) == valueStr)
				{
					return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike the other loaders, this one lets read and parse errors reach the caller.
		/// </summary>
		public static System.Xml.XmlDocument loadDocument(string filePath)
		{
			string xmlString = FileUtil.fileToString(filePath);
			System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
			xDoc.XmlResolver = null;
			xDoc.LoadXml(xmlString);
			return xDoc;
		}


		//下面这个方法用于把一个XML文件加载进XMLDocument对象
		public static XmlDocument loadXMLDocFile(string xmlPath)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(xmlPath);
				return doc;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Same as readRootNode, but for a root element named "d_command".
		/// </summary>
		public static XmlNode readRootNodeCommand(string xmlString)
		{
			try
			{
				XmlDocument doc = loadXMLDoc(xmlString);
				if (doc != null)
				{
					XmlNode node = doc.SelectSingleNode("d_command");
					return node;
				}
				else
				{
					return null;
				}
			}
			catch
			{
				return null;
			}
		}
	}
}
