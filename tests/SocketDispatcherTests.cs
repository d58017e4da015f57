/*
 * Exercises SocketDispatcher end to end against local loopback servers. It covers framing outgoing
 * messages, rebuilding incoming frames that arrive joined or split across reads, holding messages
 * back with locks, falling back to an HTTP CONNECT proxy tunnel, switching and closing links, and
 * routing statuses and messages through HandleMsgDispatcher to command and mediator classes found
 * by namespace. Each dispatcher is built by NewDispatcher, which registers it under a string key
 * so that DispatcherUtil and InsideMsgUtil can reach it by that key. Statuses and messages are
 * then polled with the Net and Frames helpers, which step host frames until something arrives or a
 * timeout fails the test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using New.PokerCommon.BaseBusiness;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.MsgIntercept;
using New.PokerCommon.MsgIntercept.Interface;
using New.PokerCommon.Net;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Net.JJImpl;
using New.PokerCommon.Util;
using New.PokerUtil;
using Stubs.Servers;
using UnityEngine;
using Xunit;

namespace NewPoker.Tests
{
    public class SocketDispatcherTests
    {
        /// <summary>
        /// The two message types the Burst server replies with; each carries one int field, so the
        /// replies can be told apart by value as well as by type.
        /// </summary>
        private const int TYPE_A = (int)CommandMsgType.MSG_SC_SEVERNUM_RE;
        private const int TYPE_B = (int)CommandMsgType.MSG_C_KICK_OUT_SERVER;

        /// <summary>
        /// A and B build complete wire frames whose int field holds n, which ValueOf reads back on
        /// arrival; for example, A(3) is later received as TYPE_A with value 3.
        /// </summary>
        private static byte[] A(int n) => Wire.Frame(new JJCenterServerResDef { iNum = n }, TYPE_A);
        private static byte[] B(int n) => Wire.Frame(new JJCommonClientResDef { iResult = n }, TYPE_B);

        /// <summary>
        /// Registration under strKey is what lets key-based helpers such as DispatcherUtil.SendMsg
        /// reach this dispatcher.
        /// </summary>
        private static SocketDispatcher NewDispatcher(string strKey)
        {
            SocketDispatcher dispatcher = new SocketDispatcher(strKey, new JJAesDec(), new JJDataPack(), new JJLogicDataPack(), null);
            DispatcherUtil.RegisterDispatcher(strKey, dispatcher);
            return dispatcher;
        }

        /// <summary>
        /// Fails the test unless the first status after connecting is link success, so callers
        /// always start from a live link.
        /// </summary>
        private static SocketDispatcher Linked(string strKey, int iPort)
        {
            SocketDispatcher dispatcher = NewDispatcher(strKey);
            dispatcher.Connect("127.0.0.1", (uint)iPort, null);
            Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, Net.NextStatus(dispatcher).m_strMsgType);
            return dispatcher;
        }

        /// <summary>
        /// Answers every frame with A1 and B2 in one write, then A3 split across two writes.
        /// </summary>
        private static IList<byte[]> Burst(byte[] frame)
        {
            // The first write joins two whole frames, so one read must yield two messages. Cutting
            // A3 after 5 bytes ends the first piece before the type field, which Wire.TypeOf reads
            // at offset 5, so the dispatcher has to keep a partial frame until the rest arrives.
            byte[] a3 = A(3);
            return new List<byte[]> { A(1).Concat(B(2)).ToArray(), a3.Take(5).ToArray(), a3.Skip(5).ToArray() };
        }

        // The int after the 3-byte header.
        private static int ValueOf(Decompression msg) => System.BitConverter.ToInt32(msg.pMsg, 3);

        /// <summary>
        /// One authentication request must reach the server as exactly one frame, and the three
        /// Burst replies must come out as A1, B2, A3 despite being joined and split on the wire.
        /// </summary>
        [Fact]
        public void SendsFramedAndReceivesInOrderAcrossReads()
        {
            using (GameServer server = new GameServer(Burst))
            {
                SocketDispatcher dispatcher = Linked("sock", server.Port);
                DispatcherUtil.SendMsg((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_REQ, new JJAuthenReqDef { iUserID = 42 }, "sock");
                // NextMsg polls until a message is available, so the three calls collect the
                // replies in arrival order whatever the read boundaries were.
                List<Decompression> msgs = new List<Decompression> { Net.NextMsg(dispatcher), Net.NextMsg(dispatcher), Net.NextMsg(dispatcher) };

                byte[] sent = server.Received.Single();
                // The frame starts with bytes 3 and 0, then a two-byte big-endian length that
                // counts the whole frame including these four bytes; bytes 0x00 0x2A would mean a
                // 42-byte frame.
                Assert.Equal(new byte[] { 3, 0 }, sent.Take(2));
                Assert.Equal(sent.Length, (sent[2] << 8) | sent[3]);
                Assert.Equal((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_REQ, Wire.TypeOf(sent));
                // The bytes after that four-byte header deserialize back into the request with
                // iUserID 42.
                Assert.Equal(42, XConvert.ToObject<JJAuthenReqDef>(sent.Skip(4).ToArray()).iUserID);
                Assert.Equal(new[] { TYPE_A, TYPE_B, TYPE_A }, msgs.Select(m => m.iMsgType));
                Assert.Equal(new[] { 1, 2, 3 }, msgs.Select(ValueOf));
                dispatcher.Close();
            }
        }

        /// <summary>
        /// LockMsg holds back every incoming message. LockMsgType holds back only the listed types,
        /// and UnlockMsg releases what was held, in arrival order.
        /// </summary>
        [Fact]
        public void LocksHoldMessagesBack()
        {
            using (GameServer server = new GameServer(Burst))
            {
                SocketDispatcher dispatcher = Linked("sock", server.Port);
                dispatcher.LockMsg();
                // The keepalive triggers the Burst reply, and the 600 ms of frames give all three
                // frames time to arrive, so a null from GetMsg shows they are held, not missing.
                dispatcher.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE);
                Frames.For(600);
                Assert.Null(dispatcher.GetMsg());

                // With only TYPE_A locked, B2 is delivered although A1 arrived before it, and
                // nothing else is, so A1 and A3 stay queued.
                dispatcher.LockMsgType(new List<int> { TYPE_A });
                Assert.Equal(2, ValueOf(dispatcher.GetMsg()));
                Assert.Null(dispatcher.GetMsg());
                dispatcher.UnlockMsg();
                // After unlocking, the held TYPE_A messages come out in arrival order, values 1
                // then 3.
                Assert.Equal(new[] { 1, 3 }, new[] { dispatcher.GetMsg(), dispatcher.GetMsg() }.Select(ValueOf));
                dispatcher.Close();
            }
        }

        /// <summary>
        /// With no proxy configured, a refused connect ends in SOCKET_NOT_LINK. With proxy info
        /// set, the same refused connect reports SOCKET_PROXY, then link success through the proxy.
        /// </summary>
        [Fact]
        public void RefusedConnectFallsBackToProxyTunnel()
        {
            // The returned port has no listener any more, so connecting to it is refused.
            int iClosedPort = Net.FreePort();
            SocketDispatcher alone = NewDispatcher("sock");
            alone.Connect("127.0.0.1", (uint)iClosedPort, null);
            Assert.Equal(SocketStatusInfo.SOCKET_NOT_LINK, Net.NextStatus(alone).m_strMsgType);

            using (TinyProxy proxy = new TinyProxy())
            using (GameServer server = new GameServer(Burst))
            {
                SocketDispatcher dispatcher = NewDispatcher("sock");
                // The game server's address is passed with the proxy list; the Burst reply
                // received below shows that the tunnel ends at that server, not at the refused
                // port.
                dispatcher.SetProxyServerInfo(new List<string> { "127.0.0.1" }, new List<uint> { (uint)proxy.Port }, "127.0.0.1", server.Port);
                dispatcher.Connect("127.0.0.1", (uint)iClosedPort, null);
                Assert.Equal(SocketStatusInfo.SOCKET_PROXY, Net.NextStatus(dispatcher).m_strMsgType);
                Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, Net.NextStatus(dispatcher).m_strMsgType);
                Assert.True(dispatcher.IsProxy());

                dispatcher.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE);
                Assert.Equal(1, ValueOf(Net.NextMsg(dispatcher)));
                // The server received exactly one frame, the keepalive, unchanged by the proxy.
                Assert.Equal((int)CommandMsgType.MSG_C2C_KEEPALIVE, Wire.TypeOf(server.Received.Single()));
                dispatcher.Close();

                // with no intranet host, ChangeConnect tunnels to the new server; this proxy answers in HTTP/1.1
                TcpListener proxy11 = new TcpListener(IPAddress.Loopback, 0);
                // A bare listener receives the tunnel request, so the test can read the CONNECT
                // line and answer it by hand.
                proxy11.Start();
                // The dispatcher is linked straight to the server before proxy info is set, so
                // ChangeConnect starts from a live link.
                SocketDispatcher direct = Linked("sock", server.Port);
                direct.SetProxyServerInfo(new List<string> { "127.0.0.1" }, new List<uint> { (uint)((IPEndPoint)proxy11.LocalEndpoint).Port }, "127.0.0.1", server.Port);
                direct.ChangeConnect("127.0.0.1", (uint)iClosedPort, "", 0);
                // Pending turns true once the dispatcher's tunnel connection is waiting, so
                // AcceptTcpClient does not block.
                Frames.Until(proxy11.Pending);
                using (TcpClient tunnel = proxy11.AcceptTcpClient())
                {
                    byte[] buf = new byte[256];
                    // The request is taken from a single Read of up to 256 bytes.
                    string strRequest = Encoding.ASCII.GetString(buf, 0, tunnel.GetStream().Read(buf, 0, buf.Length));
                    // The blank line after the status line ends the response, which the dispatcher
                    // has to accept before it reports link success.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    tunnel.GetStream().Write(answer, 0, answer.Length);
                    // The CONNECT target is the port given to ChangeConnect, followed by a space
                    // before the protocol version.
                    Assert.StartsWith("CONNECT 127.0.0.1:" + iClosedPort + " ", strRequest);
                    // ChangeConnect first reports SOCKET_NORMAL, then the proxy fallback and the
                    // link, in that order.
                    Assert.Equal(new[] { SocketStatusInfo.SOCKET_NORMAL, SocketStatusInfo.SOCKET_PROXY, SocketStatusInfo.SOCKET_LINK_SUCCESS },
                        new[] { Net.NextStatus(direct), Net.NextStatus(direct), Net.NextStatus(direct) }.Select(st => st.m_strMsgType));
                }
                direct.Close();
                proxy11.Stop();
            }
        }

        /// <summary>
        /// Covers a server that closes the link, relinking with Connect, switching with
        /// ChangeConnect, and closing without a logged exception.
        /// </summary>
        [Fact]
        public void ChangeConnectCloseAndServerClose()
        {
            using (GameServer first = new GameServer(f => null))
            using (GameServer second = new GameServer(Burst))
            {
                SocketDispatcher dispatcher = Linked("sock", first.Port);
                dispatcher.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE);
                // the first server closes the connection on that frame
                Assert.Equal(SocketStatusInfo.SOCKET_NOT_LINK, Net.NextStatus(dispatcher).m_strMsgType);
                // 300 ms of frames with no further status show the server close is reported only
                // once.
                Frames.For(300);
                Assert.Null(dispatcher.GetSocketStatus());
                // after the server closed, a plain Connect links again
                dispatcher.Connect("127.0.0.1", (uint)second.Port, null);
                Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, Net.NextStatus(dispatcher).m_strMsgType);

                // ChangeConnect to the same server still drops and relinks, reporting
                // SOCKET_NORMAL and then link success.
                dispatcher.ChangeConnect("127.0.0.1", (uint)second.Port, "", 0);
                Assert.Equal(SocketStatusInfo.SOCKET_NORMAL, Net.NextStatus(dispatcher).m_strMsgType);
                Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, Net.NextStatus(dispatcher).m_strMsgType);
                // SendMsg returns a positive value on a live link, and -1 after Close, as the last
                // assertion expects.
                Assert.True(dispatcher.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE) > 0);
                Assert.Equal(TYPE_A, Net.NextMsg(dispatcher).iMsgType);
                // Only the keepalive reached the second server; Connect and ChangeConnect sent no
                // frame of their own.
                Assert.Single(second.Received);

                // switching or closing a live connection drops its pending read without a log line
                StringWriter log = new StringWriter();
                // Console output is captured so that the test can check no exception text is
                // printed while a pending read is dropped; it is restored before the assertion
                // runs.
                TextWriter console = System.Console.Out;
                System.Console.SetOut(log);
                dispatcher.ChangeConnect("127.0.0.1", (uint)second.Port, "", 0);
                // Waiting for IsConnect makes Close hit a live connection that has a read
                // outstanding.
                Frames.Until(dispatcher.IsConnect);
                dispatcher.Close();
                Frames.For(300);
                System.Console.SetOut(console);
                Assert.DoesNotContain("Exception", log.ToString());
                Assert.Equal(-1, dispatcher.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE));
            }
        }

        /// <summary>
        /// Uses a real HandleMsgDispatcher under key "bull" and a Recorder under key "main", and
        /// then a second handler whose commands come from this test assembly.
        /// </summary>
        [Fact]
        public void HandleMsgDispatcherRoutesStatusesAndMessagesToCommands()
        {
            // init prepares globalParams for a scene, so the keys can be set on it; the bulletin
            // logic's output is expected at the Recorder under "main", the key stored as m_strKey.
            GDUtil.init(null, null, null, false, "socketScene");
            GDUtil.globalParams.m_strKey = "main";
            GDUtil.globalParams.m_strBullKey = "bull";
            Recorder main = new Recorder("main");
            InsideMsgUtil.RegisterHandleMsgDispatcher(main);
            // The server answers every frame it receives with this one bulletin frame.
            byte[] notice = Wire.Frame(new BullNotice { szContent = "hello" }, (int)CommandMsgType.MSG_S2C_BULL);

            using (GameServer server = new GameServer(f => new List<byte[]> { notice }))
            {
                GameObject go = new GameObject("logic");
                HandleMsgDispatcher handler = go.AddComponent<HandleMsgDispatcher>();
                handler.Init("bull", "New.PokerCommon.BaseBusiness");
                InsideMsgUtil.RegisterHandleMsgDispatcher(handler);
                // Clearing the commands loaded by Init means the link success reaches no command,
                // so nothing is sent, which the Empty assertion checks after 300 ms of frames.
                handler.ClearGameLogic();
                SocketDispatcher dispatcher = NewDispatcher("bull");
                dispatcher.Connect("127.0.0.1", (uint)server.Port, null);
                Frames.Until(dispatcher.IsConnect);
                Frames.For(300);
                Assert.Empty(server.Received);

                // once the commands are back, the next socketLinkSuccess reaches both bulletin
                // commands, which keep the link alive; the server's bulletin reaches the main key
                handler.Init("bull", "New.PokerCommon.BaseBusiness");
                dispatcher.ChangeConnect("127.0.0.1", (uint)server.Port, "", 0);
                // Waits until the server holds two keepalive frames and main has recorded two
                // BULL_MESSAGE entries.
                Frames.Until(() => server.Received.Count == 2 && main.Of(BulletGameLogic.BULL_MESSAGE).Count == 2);
                Assert.All(server.Received, f => Assert.Equal((int)CommandMsgType.MSG_C2C_KEEPALIVE, Wire.TypeOf(f)));
                Assert.Equal("hello", ((BullNotice)main.Of(BulletGameLogic.BULL_MESSAGE)[0]).szContent);

                // With the commands cleared again, a bulletin sent under "bull" reaches nothing,
                // so main's count stays at 2.
                handler.ClearGameLogic();
                InsideMsgUtil.SendNetMsg((int)CommandMsgType.MSG_S2C_BULL, new BullNotice(), "bull");
                Assert.Equal(2, main.Of(BulletGameLogic.BULL_MESSAGE).Count);
                // Destroying the handler object and the dispatcher releases the "bull" key before
                // the next part.
                Object.Destroy(go);
                DispatcherUtil.DestorySocketDispatcher("bull");

                // a game's own command and mediator, in a namespace of the game's assembly
                HandleMsgDispatcher own = new GameObject("own").AddComponent<HandleMsgDispatcher>();
                // The namespace given to Init is where OwnCommand and OwnMediator live; the
                // expected Heard order shows the command hearing each message before the mediator.
                own.Init("own", "NewPoker.Tests.OwnGame");
                InsideMsgUtil.RegisterHandleMsgDispatcher(own);
                SocketDispatcher ownSocket = NewDispatcher("own");
                ownSocket.Connect("127.0.0.1", (uint)server.Port, null);
                // The link success reaches both classes, giving two entries.
                Frames.Until(() => OwnGame.OwnCommand.Heard.Count == 2);
                // The inside message and the bulletin that answers the keepalive add four more
                // entries, for six in all.
                InsideMsgUtil.SendInsideMsg("inside", null, "own");
                ownSocket.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE);
                Frames.Until(() => OwnGame.OwnCommand.Heard.Count == 6);
                // After clearing, a second inside message and bulletin must add nothing; 300 ms of
                // frames give them time, and Heard still holds exactly six entries.
                own.ClearGameLogic();
                InsideMsgUtil.SendInsideMsg("inside", null, "own");
                ownSocket.SendMsg(new JJCommonKeepAliveMsgDef(), (int)CommandMsgType.MSG_C2C_KEEPALIVE);
                Frames.For(300);
                // Network messages are recorded by their numeric type, so the expected strings use
                // the number of MSG_S2C_BULL.
                string strBull = ((int)CommandMsgType.MSG_S2C_BULL).ToString();
                Assert.Equal(new[] { "command " + SocketStatusInfo.SOCKET_LINK_SUCCESS, "mediator " + SocketStatusInfo.SOCKET_LINK_SUCCESS,
                    "command inside", "mediator inside", "command " + strBull, "mediator " + strBull }, OwnGame.OwnCommand.Heard);
                Object.Destroy(own.gameObject);
                DispatcherUtil.DestorySocketDispatcher("own");
            }
        }
    }
}

namespace NewPoker.Tests.OwnGame
{
    /// <summary>
    /// Records every network and inside message it hears as "command " plus the message type, in
    /// the static Heard list that the test reads.
    /// </summary>
    public class OwnCommand : IGameLogicCommand
    {
        /// <summary>
        /// Static, so the test reads it without reaching the instance the handler creates; the
        /// tests do not clear it.
        /// </summary>
        public static readonly List<string> Heard = new List<string>();

        public void HandleNetMsg(int iMsgType, byte[] pMsg, int iLen, string strKey) => Heard.Add("command " + iMsgType);
        public void HandleInsideMsg(string strMsgType, object msgContent) => Heard.Add("command " + strMsgType);
        public void UpdateFiftyMs() { }
    }

    /// <summary>
    /// Writes into the same list as OwnCommand, with the prefix "mediator ", so one list shows how
    /// the two calls interleave.
    /// </summary>
    public class OwnMediator : IGameLogicMediator
    {
        public void HandleNetMsg(int iMsgType, byte[] pMsg, int iLen, string strKey) => OwnCommand.Heard.Add("mediator " + iMsgType);
        public void HandleInsideMsg(string strMsgType, object msgContent) => OwnCommand.Heard.Add("mediator " + strMsgType);
        public void UpdateFiftyMs() { }
    }
}
