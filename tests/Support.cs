using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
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
        public static byte[] Stamp(object msg, int iMsgType)
        {
            byte[] data = XConvert.ToByte(msg);
            new JJLogicDataPack().Pack(data, iMsgType);
            return data;
        }

        public static byte[] Frame(object msg, int iMsgType) => new JJDataPack().Pack(Stamp(msg, iMsgType), true);

        public static int TypeOf(byte[] frame) => BitConverter.ToUInt16(frame, 5);
    }

    public static class Frames
    {
        /// <summary>
        /// Steps frames until the condition holds, failing after the timeout.
        /// </summary>
        public static void Until(Func<bool> condition, int iTimeoutMs = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < iTimeoutMs, "timed out");
                UnityHost.StepFrame();
                Thread.Sleep(5);
            }
        }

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

        public void HandleMsgDispatcher(int iMsgType, byte[] pMsg, int iLen) => Net.Add(new KeyValuePair<int, byte[]>(iMsgType, pMsg));
        public void ClearGameLogic() { }
        public void HandleInteralMsgDispatcher(string sMsg, object content) => Inside.Add(new KeyValuePair<string, object>(sMsg, content));
        public string GetKey() => m_strKey;

        public List<object> Of(string strMsg) => Inside.FindAll(kv => kv.Key == strMsg).ConvertAll(kv => kv.Value);
    }
}
