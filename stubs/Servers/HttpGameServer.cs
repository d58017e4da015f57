// Stand-in for the game's HTTP server: answers each GET through its starter's reply function
// (status and body; for a 3xx the body is the Location), and closes each connection after its answer.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Stubs.Servers
{
    public class HttpGameServer : LoopbackServer
    {
        public enum BodyMode
        {
            ContentLength,
            Chunked,
            ConnectionClose,
        }

        private readonly Func<string, Tuple<int, string>> m_reply;
        private readonly List<string> m_requests = new List<string>();

        /// <summary>
        /// How the body is framed: by Content-Length, chunked, or by closing the connection.
        /// </summary>
        public BodyMode Mode = BodyMode.ContentLength;

        /// <summary>
        /// reply gets the request's path and query and returns its status and body.
        /// </summary>
        public HttpGameServer(Func<string, Tuple<int, string>> reply)
        {
            m_reply = reply;
        }

        public string Url => "http://127.0.0.1:" + Port;

        /// <summary>
        /// The head (request line and headers) of each request received.
        /// </summary>
        public List<string> Requests
        {
            get { lock (m_requests) return new List<string>(m_requests); }
        }

        protected override void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StringBuilder head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Append((char)b);
                }
                lock (m_requests) m_requests.Add(head.ToString());

                Tuple<int, string> answer = m_reply(head.ToString().Split(' ')[1]);
                string strBody = answer.Item2 ?? "";
                StringBuilder response = new StringBuilder("HTTP/1.1 " + answer.Item1 + " Stub\r\nConnection: close\r\n");
                if (answer.Item1 / 100 == 3)
                {
                    response.Append("Location: " + strBody + "\r\n");
                }
                if (Mode == BodyMode.ContentLength)
                {
                    response.Append("Content-Length: " + Encoding.UTF8.GetByteCount(strBody) + "\r\n\r\n" + strBody);
                }
                else if (Mode == BodyMode.Chunked)
                {
                    response.Append("Transfer-Encoding: chunked\r\n\r\n");
                    if (strBody.Length > 0)
                    {
                        response.Append(Encoding.UTF8.GetByteCount(strBody).ToString("x") + "\r\n" + strBody + "\r\n");
                    }
                    response.Append("0\r\n\r\n");
                }
                else
                {
                    response.Append("\r\n" + strBody);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(response.ToString());
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
            }
            finally
            {
                client.Close();
            }
        }
    }
}
