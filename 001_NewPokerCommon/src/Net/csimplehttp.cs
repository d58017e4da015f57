/*
 * Sends one HTTP/1.1 GET or POST over a raw TcpClient and parses the reply by hand. SyncVisit
 * builds the request with makeReqStr, connects to the URL's host (or DplusIP when set), writes the
 * headers and body, and reads until the server closes. ParseResponseHeader then fills StatusCode,
 * responseHeaders and m_sBytes, decoding chunked bodies through ParseChunckData. A 302 with
 * Location calls SyncVisit again. AsyncVisit runs the same work through BeginInvoke, so callers
 * poll isDone, bytes and error; CancelRequest sets a flag and closes the connection.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using New.PokerUtil;

namespace New.PokerCommon.Net {
	public class CSimpleHttp  {
		public ConnectionType Connection;
		public string Host;
		public System.Text.Encoding Encoding;
		public string PostData;
		public bool KeepAlive;
		public int StatusCode;
		private TcpClient m_sTcpClient;
		private byte[] m_sBytes;
		private string m_strError;
		private WebHeaderCollection responseHeaders;
		/// <summary>
		/// When set, the TCP connection goes to this address instead of the URL's host, while the
		/// Host header still names the URL's host or the Host field.
		/// </summary>
		public string DplusIP;
		public CSimpleHttp()
		{
			Connection = ConnectionType.GET;
			Encoding = System.Text.Encoding.UTF8;
			KeepAlive = false;
			StatusCode = 0;
			m_bIsDone = false;
			m_bCancelAsync = false;
			// ConnectTimeOut is in seconds; SyncVisit multiplies it by 1000, so the default of 3
			// becomes a 3000 ms connect limit.
			m_iConnectTimeOut = 3;
			responseHeaders = new WebHeaderCollection();
		}

		#region 请求的数据
		public byte[] bytes {
			get {
				return m_sBytes;
			}
		}
		#endregion
		
		#region 请求的文本
		public string text {
			get {
				if (bytes != null)
					return Encoding.GetString(bytes);
				else
					return null;
			}
		}
		#endregion

		#region 发生的错误描述 
		public string error {
			get {
				return m_strError;
			}
		}
		#endregion
		
		private bool m_bIsDone;
		public bool isDone {
			get {
				return m_bIsDone;
			}
		}
		
		#region 获取或设置过期时间 
		/// <summary>
		/// 获取或设置过期时间
		/// </summary>
		/// <value>The connect time out.</value>
		public int ConnectTimeOut {
			get {
				return m_iConnectTimeOut;
			}
			set {
				m_iConnectTimeOut = value;
			}
		}

		private bool m_bCancelAsync;
		private int m_iConnectTimeOut;
		#endregion

		#region  阻塞主线程以获取发送数据后的返回值                      最底层的方法                   call
		/// <summary>
		/// Blocks until the exchange ends and returns the body, or null when none was parsed. Any
		/// failure, including a non-2xx status, is caught and left as text in error rather than
		/// thrown.
		/// </summary>
		public byte[] SyncVisit(string url)
		{
			try {
				// The cancel flag is read only here, at the start. AsyncVisit clears it, and a
				// cancel during the exchange takes effect by closing the socket instead.
				if (m_bCancelAsync)
					throw new Exception("user cancelled http request.");

				m_bIsDone = false;
				m_strError = null;
				m_sBytes = null;
				StatusCode = 0;
				m_sTcpClient = new TcpClient();
				string host;
				int port;
                string sendBuf = makeReqStr(url, out host, out port);

				Debug.Log("host:"+host +" port:"+port.ToString()+" DplusIP:"+DplusIP);

                if (DplusIP != null)
                {
                    host = DplusIP;
                }
				m_sTcpClient = CAsyncTcpClient.Connect(host, port, m_iConnectTimeOut * 1000);
			    m_sTcpClient.Client.Send(Encoding.GetBytes(sendBuf));

				if (Connection == ConnectionType.POST && PostData != null)
				{
					byte[] sendBody =Encoding.GetBytes(PostData);
					int iSendComplate = 0;
					int iSend = 0;
					while (iSendComplate != sendBody.Length)
					{
						// The body goes out in slices of at most 10240 bytes; for example, 25000
						// bytes are sent as 10240, 10240 and 4520.
						iSend = sendBody.Length -iSendComplate > 10240? 10240: sendBody.Length-iSendComplate;
						m_sTcpClient.Client.Send(sendBody, iSendComplate, iSend, SocketFlags.None);
						iSendComplate += iSend;
					}
				}

                NetworkStream networkStream = m_sTcpClient.GetStream();
				byte[] receBuffer = new byte[10240];
				int receiveLength = 0;
				int nowIndex = 0;
				MemoryStream ms = new MemoryStream();// used to expand buffer when object's length is too long.
                // Read returns 0 only when the server closes the connection, so with KeepAlive
                // false the Connection: close header is what ends this loop; with keep-alive the
                // loop waits for the server to close.
                while ((receiveLength = networkStream.Read(receBuffer, 0, receBuffer.Length)) > 0) {
					ms.Write(receBuffer, 0, receiveLength); 
				} 

				if (ms.Length == 0) {
				    networkStream.Close();
                    m_sTcpClient.Close();
					return null;
				}
				
				byte[] result = ms.ToArray();
				ParseResponseHeader(result, out nowIndex);

				networkStream.Close();
				networkStream = null;
                m_sTcpClient.Close();
				m_sTcpClient = null;

				// Host is cleared so that makeReqStr takes the Host header from the new URL; each
				// redirect is a nested SyncVisit that resets its own status, body and error first.
				if (StatusCode == 302 && responseHeaders["Location"] != null) {
					Host = null;
					return SyncVisit(responseHeaders["Location"]);
				}

				// This is thrown after parsing, so m_sBytes already holds the error response body
				// and is still returned, with error set.
				if(StatusCode/100 != 2)
				{
					throw new Exception("Error StatusCode "+StatusCode+"url:"+url);
				}
				
			} catch (Exception ex) {
				m_strError = "Exception: " + ex.Message;
				TcpClient client = m_sTcpClient;
				if (client != null)
					client.Close();
			}
			m_bIsDone = true;
			return m_sBytes;
		}
		#endregion

		#region 异步访问
		delegate void AsyncLogic(string str);
		/// <summary>
		/// Runs SyncVisit through BeginInvoke; asyncCallbackMethod then calls EndInvoke on the same
		/// delegate, which is passed along as the async state.
		/// </summary>
		public void AsyncVisit(string url) {
			AsyncLogic asyncLogic = new AsyncLogic(asyncSendHttp);
			AsyncCallback callback = new AsyncCallback(asyncCallbackMethod);
			m_bCancelAsync = false;
			asyncLogic.BeginInvoke(url, callback, asyncLogic);
		}
		
		/// <summary>
		/// 取消
		/// </summary>
		public void CancelRequest()
		{
			// Closing the client makes a send or read in progress fail, and SyncVisit turns that
			// failure into error text. The flag also stops any later SyncVisit on this object
			// until AsyncVisit clears it.
			m_bCancelAsync = true;
			if (m_sTcpClient != null)
			{
				m_sTcpClient.Close();
				m_sTcpClient = null;
			}
		}
		#endregion

		#region  请求字符串
        /** 
         * \brief request str
         */
        protected string makeReqStr(string url, out string host, out int port) {
			// Splits the URL with UrlUtil.ParseUrl and returns its host and port for the connect.
			// The Host field, once set, stays for later calls and takes precedence over the URL's
			// host in the header.
			string str_host = "";
			int int_port = 0;
			string str_uri = "";
            UrlUtil.ParseUrl(url, out  str_host, out  int_port, out str_uri);
			
			host = str_host;
			port = int_port;
			if (Host == null)
				Host = host;
			string request = Connection == ConnectionType.GET ? "GET" : "POST";
			request += " "+ str_uri +" HTTP/1.1\r\n";
			request += "Accept: */*\r\n";
			request += "Accept-Language: zh-cn\r\n";
			request += "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)\r\n";
			request += "Host: "+ Host + "\r\n";
			if (Connection == ConnectionType.POST && !string.IsNullOrEmpty(PostData))
			{
				// Content-Length counts the encoded bytes of PostData, matching what SyncVisit
				// sends, rather than its characters.
				request += "Content-Length: " + Encoding.GetBytes(PostData).Length + "\r\n";
				request += "Content-Type: application/x-www-form-urlencoded\r\n";
			}
			request += "Connection: "+(KeepAlive ? "keep-alive" : "close");
			request += "\r\n\r\n";
			return request;
		}
		#endregion
	
		private void asyncSendHttp(string url)
		{
			SyncVisit(url);
		}

		private void asyncCallbackMethod(IAsyncResult iar)
		{
			AsyncLogic logic = (AsyncLogic)iar.AsyncState;
			logic.EndInvoke(iar);
		}
	
		/// <summary>
		/// Decodes a chunked body. Each size line must be a bare hex number of 1 to 15 digits;
		/// anything else, such as a size with an extension after ';', ends decoding. Example:
		/// "5\r\nhello\r\n0\r\n\r\n" yields "hello", since the 0 size adds nothing and the empty
		/// line after it stops the loop. The decoded text is encoded back into m_sBytes.
		/// </summary>
		private void ParseChunckData(byte[] buffer, int startIndex)
		{ 
			string tmp = Encoding.GetString(buffer, startIndex, buffer.Length - startIndex);
			StringReader chuncRead = new StringReader(tmp);
			string result = "";
			while (chuncRead.Peek() > -1)
			{
				string line = chuncRead.ReadLine();
				System.Text.RegularExpressions.Match match= System.Text.RegularExpressions.Regex.Match(line, "^[0-9a-fA-F]{1,15}$");
				if(match.Success)
				{
					try {
						int len = int.Parse(match.Value, System.Globalization.NumberStyles.AllowHexSpecifier);
						if (len > 0)
						{
							// The data may hold line breaks, so it is read up to its byte length; a char
							// takes at most 3 bytes, so each read stays within the chunk.
							string chunk = "";
							for (int left = len; left > 0 && chuncRead.Peek() > -1; left = len - Encoding.GetByteCount(chunk))
							{
								char[] part = new char[Math.Max(1, left / 3)];
								chunk += new string(part, 0, chuncRead.ReadBlock(part, 0, part.Length));
							}
							result += chunk;
							// Skips the CRLF that ends each chunk's data.
							chuncRead.ReadLine();
						}
					} catch (Exception ex) {
						Debug.Log("ParseResponseHeader:" + ex.Message);
					}
				}else
				{
					break;
				}
			}
			m_sBytes = Encoding.GetBytes(result);
		}

        /** 
         * \brief 解析响应头
         */
		private void ParseResponseHeader(byte[] buffer, out int startIndex)
		{
            // Headers from an earlier call, including one that led to a redirect, are cleared
            // first.
            responseHeaders.Clear();
			string responseText = Encoding.GetString(buffer);
			StringReader responseRead = new StringReader(responseText); 
            //截取头
			int pos = responseText.IndexOf("\r\n\r\n") + 4;
			// The header block runs through the first blank line, and its encoded byte count is
			// the offset at which the body starts in buffer.
			string httphead = responseText.Substring(0, pos);
			startIndex = Encoding.GetBytes(httphead).Length;

            //读取状态码
			if (responseRead.Peek() > -1) {
				string line = responseRead.ReadLine();
				// The status code is the first three-digit run on the status line, for example 200
				// from "HTTP/1.1 200 OK".
				System.Text.RegularExpressions.Match match= System.Text.RegularExpressions.Regex.Match(line, @"\d\d\d");
				if(match.Success) {
					StatusCode = int.Parse(match.Value);
				}
			}
            //读取header
			while (responseRead.Peek() > -1){
				string line = responseRead.ReadLine();
				if (line != "") {                                                                        // 每一个http数据块结尾有个换行
					// Each header splits at its first colon; a name the collection rejects is
					// dropped by the empty catch.
					System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(line, @"([^:]+):(.+)");
					if (match.Success) {
						try {
							responseHeaders.Add(match.Groups[1].Value.Trim(), match.Groups[2].Value.Trim());
						} catch {
						}
					}
				} else {
                    //读取data
					if (responseHeaders["Content-Length"] != null) {
						// The declared length must fit within what was received, or an exception
						// ends the visit; received bytes beyond that length are ignored.
						int len = int.Parse(responseHeaders["Content-Length"]); 
						if (len < 0 || len > buffer.Length - startIndex)
							throw new Exception("Invalid Content-Length " + len + ", received " + (buffer.Length - startIndex));
						m_sBytes = new byte[len];
						Array.Copy(buffer, startIndex, m_sBytes, 0, m_sBytes.Length);
					} else if (String.Compare(responseHeaders["Transfer-Encoding"], "chunked" , true) == 0) {
						ParseChunckData(buffer, startIndex);
					} else {
						// Without either header, the body is everything after the blank line, and
						// a Content-Length header is recorded for it.
						m_sBytes = new byte[buffer.Length - startIndex];
						Array.Copy(buffer, startIndex, m_sBytes, 0, m_sBytes.Length);
						responseHeaders.Add("Content-Length", m_sBytes.Length.ToString());
						Debug.Log("len: " + (m_sBytes.Length.ToString()));
					}
					break;
				}
			}
			responseRead.Close();
		}
    }
}
