/*
 * Test fixture standing in for a game's network side. VirtualServer records every message the
 * client sends, and it feeds queued server messages and socket status changes into the queues
 * handed to RegisterQueueData, so that call must come before Push or PushStatus. Game wires a
 * VirtualServer into a SingleDispatcher under its key and sets the shared GDUtil user data for the
 * main key. It also hosts a HandleMsgDispatcher on its own GameObject. Deliver goes through the
 * queue and a frame, while Route calls the handler directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using New.PokerCommon.MsgIntercept;
using New.PokerCommon.MsgIntercept.Interface;
using New.PokerCommon.Net;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Util;
using New.PokerUtil;
using UnityEngine;

namespace NewPoker.Tests
{
    /// <summary>
    /// The test's own single-player server: records what is sent, queues what the test pushes.
    /// </summary>
    public class VirtualServer : IVirtualServer
    {
        private Queue m_queMsg;
        private Queue m_queStatus;
        /// <summary>
        /// Guarded by its own lock, and Received hands out a copy, so a test can enumerate the
        /// messages while more are being recorded.
        /// </summary>
        private readonly List<KeyValuePair<int, byte[]>> m_received = new List<KeyValuePair<int, byte[]>>();

        public void HandleNetMsg(int iMsgType, byte[] pMsg, int iLen)
        {
            lock (m_received) m_received.Add(new KeyValuePair<int, byte[]>(iMsgType, pMsg));
        }

        public void RegisterQueueData(Queue queMsg, Queue queSocketExp)
        {
            m_queMsg = queMsg;
            m_queStatus = queSocketExp;
        }

        public List<KeyValuePair<int, byte[]>> Received
        {
            get { lock (m_received) return new List<KeyValuePair<int, byte[]>>(m_received); }
        }

        /// <summary>
        /// Decodes each recorded payload of the given type with XConvert, oldest first.
        /// </summary>
        public List<T> Sent<T>(int iMsgType) => Received.Where(kv => kv.Key == iMsgType).Select(kv => XConvert.ToObject<T>(kv.Value)).ToList();

        public void Push(int iMsgType, params object[] parts)
        {
            // The parts are serialised one after another into one payload, and its full length is
            // passed on.
            byte[] data = parts.SelectMany(XConvert.ToByte).ToArray();
            m_queMsg.Enqueue(new Decompression(iMsgType, data, data.Length));
        }

        public void PushStatus(string strStatus) => m_queStatus.Enqueue(new SocketStatusInfo(strStatus, null));
    }

    /// <summary>
    /// What a game scene holds: scene data, a single-player dispatcher and the BaseBusiness commands
    /// under one key, and a recorder as the default inside-message handler.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public const int USER_ID = 1001;
        public readonly VirtualServer Server = new VirtualServer();
        public readonly Recorder Events = new Recorder("main");
        public readonly HandleMsgDispatcher Handler;
        private readonly GameObject m_go = new GameObject("logic");
        private readonly string m_strKey;

        public Game(string strKey = "main")
        {
            m_strKey = strKey;
            // Only the main game sets user 1001, the bulletin key and the default inside-message
            // handler; any other key just adds its dispatcher, so its inside messages reach the
            // main game's recorder.
            if (strKey == "main")
            {
                GDUtil.init(null, null, null, false, "game");
                GDUtil.globalParams.m_strKey = "main";
                GDUtil.globalParams.m_strBullKey = "bull";
                GDUtil.globalParams.m_iUserId = USER_ID;
                GDUtil.myPlay.m_iUserID = USER_ID;
                InsideMsgUtil.RegisterDefaultHandleMsgDispatcher(Events);
                DispatcherUtil.RegisterDefaultDispatcher(strKey, new SingleDispatcher(Server));
            }
            else
            {
                DispatcherUtil.RegisterDispatcher(strKey, new SingleDispatcher(Server));
            }
            Handler = m_go.AddComponent<HandleMsgDispatcher>();
            Handler.Init(strKey, "New.PokerCommon.BaseBusiness");
        }

        /// <summary>
        /// Queues a server message and runs the frame that routes it.
        /// </summary>
        public void Deliver(int iMsgType, params object[] parts)
        {
            Server.Push(iMsgType, parts);
            UnityHost.StepFrame();
        }

        public void Route(int iMsgType, params object[] parts)
        {
            // Skips the server queue and the frame, so the handler has run before Route returns.
            byte[] data = parts.SelectMany(XConvert.ToByte).ToArray();
            ((IHandleMsgDispatcher)Handler).HandleMsgDispatcher(iMsgType, data, data.Length);
        }

        public List<string> Names => Events.Inside.Select(kv => kv.Key).ToList();

        /// <summary>
        /// Swaps to network byte order; on a little-endian host BE(1) is 16777216.
        /// </summary>
        public static int BE(int v) => IPAddress.HostToNetworkOrder(v);
        public static uint BE(uint v) => (uint)IPAddress.HostToNetworkOrder((int)v);

        public void Dispose()
        {
            // Destroying the object runs the handler's OnDestroy, if it has one, and takes it off
            // the frame loop; only this game's key is removed, so any other key a test registers
            // stays until the test removes it.
            UnityEngine.Object.Destroy(m_go);
            DispatcherUtil.DestorySocketDispatcher(m_strKey);
        }
    }
}
