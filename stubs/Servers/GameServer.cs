// Stand-in for the game's TCP server: it reads frames as JJDataPack writes them (version, flag,
// big-endian total length), hands each to its starter's reply function and writes back what that
// returns. No game rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Servers
{
    public class GameServer : LoopbackServer
    {
        private readonly Func<byte[], IList<byte[]>> m_reply;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private readonly List<byte[]> m_received = new List<byte[]>();

        /// <summary>
        /// reply gets each whole frame and returns the chunks to write back, each in its own write
        /// (a frame may be split across chunks, or several frames joined in one); null closes the
        /// connection.
        /// </summary>
        public GameServer(Func<byte[], IList<byte[]>> reply)
        {
            m_reply = reply;
        }

        public List<byte[]> Received
        {
            get { lock (m_received) return new List<byte[]>(m_received); }
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int offset)
        {
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0) return false;
                offset += read;
            }
            return true;
        }

        protected override void Serve(TcpClient client)
        {
            client.NoDelay = true;
            lock (m_clients) m_clients.Add(client);
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[4];
                while (ReadFully(stream, header, 0))
                {
                    byte[] frame = new byte[(header[2] << 8) | header[3]];
                    Array.Copy(header, frame, 4);
                    if (!ReadFully(stream, frame, 4)) break;
                    lock (m_received) m_received.Add(frame);

                    IList<byte[]> chunks = m_reply(frame);
                    if (chunks == null) break;
                    foreach (byte[] chunk in chunks)
                    {
                        stream.Write(chunk, 0, chunk.Length);
                        stream.Flush();
                        if (chunks.Count > 1) Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        public override void Dispose()
        {
            base.Dispose();
            lock (m_clients) m_clients.ForEach(c => c.Close());
        }
    }
}
