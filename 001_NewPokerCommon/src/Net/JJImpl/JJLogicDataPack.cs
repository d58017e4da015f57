/*
 * Reads and writes the message header at the front of a message buffer through XConvert. Pack
 * stamps version 0x03 and the message type, narrowed to UInt16, into it in place; UnPack returns
 * the type it holds.
 */
using System;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Net.Interface;
using New.PokerUtil;

namespace New.PokerCommon.Net.JJImpl
{
    public class JJLogicDataPack : ILogicDataPack
    {
        public void Pack(byte[] pData, int msgType)
        {
            JJMsgHeadDef head = XConvert.ToObject<JJMsgHeadDef>(pData);
            head.cVersion = 0x03;
            head.iMsgType = (UInt16) msgType;
            byte[] bHead = XConvert.ToByte(head);
            // Only the header's serialized length is overwritten; the rest of pData keeps its
            // bytes.
            Array.Copy(bHead, pData, bHead.Length);
        }

        public int UnPack(byte[] pData)
        {
            JJMsgHeadDef head = XConvert.ToObject<JJMsgHeadDef>(pData);
            return head.iMsgType;
        }
    }
}
