/*
 * Shared helpers for the tests. Wire builds and inspects frames the way a dispatcher packs them,
 * and Frames steps the host while polling against a time limit. Net finds free loopback ports and
 * waits for a dispatcher's next status or message, Recorder captures what is routed to a key, and
 * TinyProxy runs an external HTTP proxy process. The assembly attribute turns off parallel test
 * execution, which matters because the tests share static registries keyed by strings such as
 * "sock" and the static GDUtil state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.MsgIntercept.Interface;
using New.PokerCommon.Net.JJImpl;
using New.PokerUtil;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewPoker.Tests
{
    /// <summary>
    /// Frames a message as a socket dispatcher does: stamped by JJLogicDataPack, framed by JJDataPack.
    /// </summary>
    public static class Wire
    {
        /// <summary>
        /// Returns the same serialized array it handed to JJLogicDataPack.Pack, not any value Pack
        /// might return.
        /// </summary>
        public static byte[] Stamp(object msg, int iMsgType)
        {
            byte[] data = XConvert.ToByte(msg);
            new JJLogicDataPack().Pack(data, iMsgType);
            return data;
        }

        /// <summary>
        /// Wraps the stamped bytes with JJDataPack, giving the bytes a server writes and the form
        /// that SocketDispatcher's outgoing frames are compared against.
        /// </summary>
        public static byte[] Frame(object msg, int iMsgType) => new JJDataPack().Pack(Stamp(msg, iMsgType), true);

        /// <summary>
        /// Reads two bytes at offset 5 in machine byte order, unlike the big-endian length at bytes
        /// 2 and 3.
        /// </summary>
        public static int TypeOf(byte[] frame) => BitConverter.ToUInt16(frame, 5);
    }

    /// <summary>
    /// Both loops step one host frame and then sleep 5 ms on each turn, so waiting also advances
    /// whatever runs on frames.
    /// </summary>
    public static class Frames
    {
        /// <summary>
        /// Steps frames until the condition holds, failing after the timeout.
        /// </summary>
        public static void Until(Func<bool> condition, int iTimeoutMs = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before the clock, so a condition that already holds returns
            // without stepping, and one still false after the timeout (8 s by default) fails the
            // test.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < iTimeoutMs, "timed out");
                UnityHost.StepFrame();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Steps for a fixed time whatever the state; the tests use it to show that something did
        /// not happen within that window.
        /// </summary>
        public static void For(int iMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < iMs)
            {
                UnityHost.StepFrame();
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>
    /// A test's own handler under a key: records the inside and network messages sent there.
    /// </summary>
    public class Recorder : IHandleMsgDispatcher
    {
        private readonly string m_strKey;
        public readonly List<KeyValuePair<string, object>> Inside = new List<KeyValuePair<string, object>>();
        public readonly List<KeyValuePair<int, byte[]>> Net = new List<KeyValuePair<int, byte[]>>();

        public Recorder(string strKey) { m_strKey = strKey; }

        /// <summary>
        /// Stores the pMsg array as given and ignores iLen.
        /// </summary>
        public void HandleMsgDispatcher(int iMsgType, byte[] pMsg, int iLen) => Net.Add(new KeyValuePair<int, byte[]>(iMsgType, pMsg));
        /// <summary>
        /// Does nothing, since a Recorder holds no command classes.
        /// </summary>
        public void ClearGameLogic() { }
        public void HandleInteralMsgDispatcher(string sMsg, object content) => Inside.Add(new KeyValuePair<string, object>(sMsg, content));
        public string GetKey() => m_strKey;

        /// <summary>
        /// Returns the contents of the inside messages with that name, in arrival order, or an
        /// empty list when there are none.
        /// </summary>
        public List<object> Of(string strMsg) => Inside.FindAll(kv => kv.Key == strMsg).ConvertAll(kv => kv.Value);
    }

    public static class Net
    {
        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped before returning, so
            // connections to the port are refused until something else listens there.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return iPort;
        }

        /// <summary>
        /// Waits for the dispatcher's next status.
        /// </summary>
        public static SocketStatusInfo NextStatus(IDispatcher dispatcher, int iTimeoutMs = 8000)
        {
            SocketStatusInfo status = null;
            // The assignment inside the lambda keeps the non-null status for returning; the tests
            // call this repeatedly to get successive statuses.
            Frames.Until(() => (status = dispatcher.GetSocketStatus()) != null, iTimeoutMs);
            return status;
        }

        public static Decompression NextMsg(IDispatcher dispatcher)
        {
            Decompression msg = null;
            // Same pattern for messages, with the default 8 s timeout.
            Frames.Until(() => (msg = dispatcher.GetMsg()) != null);
            return msg;
        }
    }

    /// <summary>
    /// Debian's tinyproxy on 127.0.0.1, with a config of its own.
    /// </summary>
    public sealed class TinyProxy : IDisposable
    {
        private readonly Process m_process;
        /// <summary>
        /// The config goes to a temp file, and the port is chosen before the process starts so it
        /// can be written into that config.
        /// </summary>
        private readonly string m_strConf = Path.GetTempFileName();
        public readonly int Port = Net.FreePort();

        public TinyProxy()
        {
            File.WriteAllText(m_strConf, "Port " + Port + "\nListen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\nMaxClients 20\n");
            m_process = Process.Start(new ProcessStartInfo("tinyproxy", "-d -c " + m_strConf) { UseShellExecute = false, RedirectStandardError = true });
            // The constructor blocks until a TCP connect to the proxy succeeds, so no test talks
            // to a proxy that is not listening yet.
            Frames.Until(() =>
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (SocketException) { return false; }
            });
        }

        public void Dispose()
        {
            // The process is killed before its config file is deleted.
            m_process.Kill();
            File.Delete(m_strConf);
        }
    }
}
