/*
 * Sends one file as an HTTP multipart/form-data POST and returns the server's response. All the
 * work happens in the private constructor, which the static send overloads call. It builds the
 * form-field parts and the file header as ASCII strings, then declares the exact body length,
 * streams the body and waits for the response. The length step and the write step must pick the
 * same byte range of the file, or the declared Content-Length will not match the bytes written.
 */
using System;
using System.Net;
using System.Collections;
using System.IO;
using System.Text;

namespace com.bramero.util
{
	public class HTTPFilePoster
	{
		private static string BOUNDARY = "---------------------------BrameroForever";
		private static string EOL = "\r\n";
		private static Encoding ENCODING = Encoding.ASCII;
		private HttpWebRequest request;
		private HttpWebResponse response;
		private String filePath;
		private String fileName;
		private String fileHeader;
		private String properties;


		/// <summary>
		/// When fileName is null or empty, the full filePath is sent as the file name in the part
		/// header.
		/// </summary>
		private HTTPFilePoster(string url, Hashtable props, string fileParam, string fileName, string filePath, long sizeLimit)
		{
			this.filePath=filePath;
			if(fileName==null || fileName.Length==0)
				this.fileName=this.filePath;
			else
				this.fileName= fileName;
			// The boundary is reassigned here, before the content type and every part string are
			// built from it, so all of them share this value.
			BOUNDARY = "-----------------------------7d41e43a30adc";
			Uri myUri = new Uri(url);
			request =(HttpWebRequest)WebRequest.Create(myUri);		
			request.Method="POST";
			request.ContentType="multipart/form-data; boundary="+BOUNDARY;
			request.AllowWriteStreamBuffering = true;
			request.KeepAlive = true;
			request.Expect=null;
			

			// Order matters: the length needs the finished property and header strings, and
			// ContentLength must be set before setFile opens the request stream.
			setProperties(props);
			setFileHeader(fileParam);
			setContentLength(sizeLimit);
			
			setFile(sizeLimit);
			sendRequest();
		}

		
		
		
		/// <summary>
		/// Starts with a boundary line, then writes a disposition line, a blank line, the value and
		/// the next boundary for each entry, so the file part can follow directly. An empty table
		/// yields only the opening boundary, and a non-string key or value makes the cast throw.
		/// </summary>
		private void  setProperties(Hashtable props)
		{
			System.Text.StringBuilder temp=new StringBuilder();
			temp.Append("--"+BOUNDARY+EOL);

			IDictionaryEnumerator enumerator = props.GetEnumerator();
			while(enumerator.MoveNext()) 
			{

				String key = (String)enumerator.Key;
				String val = (String)enumerator.Value;
				temp.Append("Content-Disposition: form-data; name=\""+key+"\""+EOL);
				temp.Append(EOL);
				temp.Append(enumerator.Value);
				temp.Append(EOL+"--"+BOUNDARY+EOL);
			}
			properties=temp.ToString();

			
		}
		
		private void setFileHeader(string fileParam)
		{
			fileHeader = "Content-Disposition: form-data; name=\""+fileParam+"\"; filename=\""+fileName+"\""+EOL;
			fileHeader+="content-type: application/octet-stream"+EOL+EOL;

		}

		private void setContentLength(long sizeLimit)
		{
			long contentLength=0;
			contentLength+=ENCODING.GetByteCount(properties);
			contentLength+=ENCODING.GetByteCount(fileHeader);
			FileInfo info = new FileInfo(filePath);
			// A limit of zero, or one whose absolute value is at least the file size, counts the
			// whole file; otherwise the absolute value counts, so -200 or 200 on a 1000-byte file
			// adds 200.
			if(sizeLimit==0 || Math.Abs(sizeLimit) >= info.Length)
				contentLength+= info.Length;
			else if(sizeLimit<0)
				contentLength+= Math.Abs(sizeLimit);
			else if(sizeLimit>0)
				contentLength+=sizeLimit;
			contentLength+=ENCODING.GetByteCount(EOL+"--"+BOUNDARY+"--"+EOL);

			request.ContentLength = contentLength;
		}
		
		private void setFile(long sizeLimit)
		{
			Stream stream = request.GetRequestStream();
			stream.Write(ENCODING.GetBytes(properties),0,ENCODING.GetByteCount(properties));
			stream.Write(ENCODING.GetBytes(fileHeader),0,ENCODING.GetByteCount(fileHeader));
			FileStream fileStream = new FileStream(filePath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
			byte[] buffer = new byte[65536];
			int bytesRead = 0;

			if(sizeLimit==0 || Math.Abs(sizeLimit) >= fileStream.Length)
			{
				while((bytesRead=fileStream.Read(buffer,0,65536))>0)
				{
					stream.Write(buffer,0,bytesRead);
				}
			}
			else if(sizeLimit<0)
			{
				// A negative limit sends the tail of the file: a 1000-byte file with -200 seeks to
				// 800 and sends the last 200 bytes.
				long offset = fileStream.Length+sizeLimit;
				fileStream.Seek(offset,SeekOrigin.Begin);
				while((bytesRead = fileStream.Read(buffer,0,65536))>0)
				{
					stream.Write(buffer,0,bytesRead);
				}
			}
			else if(sizeLimit>0)
			{
				long bytesWritten=0;
				while((bytesRead = fileStream.Read(buffer,0,65536))>0)
				{
					if(bytesWritten+bytesRead <= sizeLimit)
					{
						stream.Write(buffer,0,bytesRead);
						bytesWritten+=bytesRead;
						if(bytesWritten>sizeLimit)
							break;
					}
					else
					{
						// Writes only what remains of the limit. With a 100000 limit the first
						// 65536-byte chunk fits, but the second would reach 131072, so 34464 bytes
						// go out and copying stops.
						stream.Write(buffer,0,(int)(sizeLimit-bytesWritten));
						break;
					}
				}
			}
			stream.Write(ENCODING.GetBytes(EOL+"--"+BOUNDARY+"--"+EOL),0,ENCODING.GetByteCount(EOL+"--"+BOUNDARY+"--"+EOL));
			
			stream.Close();
			fileStream.Close();
		}
		
		private void sendRequest()
		{
			response =(HttpWebResponse)request.GetResponse();
		}
		
		public HttpWebResponse getResponse()
		{
			return this.response;
		}
		
		/// <summary>
		/// A sizeLimit of zero, which the shorter overloads pass, sends the whole file.
		/// </summary>
		public static HttpWebResponse send(string url,Hashtable props,string fileKey,string fileName,string filePath,long sizeLimit)
		{	
			HTTPFilePoster filePoster = new HTTPFilePoster(url,props,fileKey,fileName,filePath,sizeLimit);
			return filePoster.getResponse();
		}
		
		public static HttpWebResponse send(string url,Hashtable props,string fileKey,string fileName,string filePath)
		{	
			HTTPFilePoster filePoster = new HTTPFilePoster(url,props,fileKey,fileName,filePath,0);
			return filePoster.getResponse();
		}
		
		public static HttpWebResponse send(string url,Hashtable props,string fileKey,string filePath)
		{

			HTTPFilePoster filePoster = new HTTPFilePoster(url,props,fileKey,null,filePath,0);
			return filePoster.getResponse();
		}
	}
}
