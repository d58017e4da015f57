// Shared part of the server stand-ins: a TCP listener on 127.0.0.1 with a port of its own choosing,
// each accepted connection served on its own thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.Servers
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

        protected LoopbackServer()
        {
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        protected abstract void Serve(TcpClient client);

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        public virtual void Dispose()
        {
            m_listener.Stop();
        }
    }
}
