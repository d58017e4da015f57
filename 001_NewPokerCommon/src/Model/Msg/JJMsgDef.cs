/*
 * Defines the JJ protocol's message classes; XConvert lays out each body after the JJMsgHeadDef
 * fields, in declaration order.
 */
using System;

namespace New.PokerCommon.Model.Msg
{
    // JJ协议的消息，整数为本机字节序

    /// <summary>
    /// 消息头，JJLogicDataPack打包时写入，每个经过socket的消息都以它开头
    /// </summary>
    public class JJMsgHeadDef
    {
        /// <summary>
        /// The header is 3 bytes on the wire: cVersion takes 1 byte and iMsgType 2, so a message
        /// type must fit in 0 to 65535.
        /// </summary>
        public byte cVersion;
        public UInt16 iMsgType;
    }

    public class JJAuthenReqDef : JJMsgHeadDef
    {
        public int iUserID;
        public int iServerID;
        [My(64)]
        public string szUserToken;
        [My(16)]
        public string szVersionNum;
        public byte cNetFlag;
        public byte cVipType;
        public byte cLoginType;
        public byte cNowVerType;
    }

    public class JJAuthenResDef : JJMsgHeadDef
    {
        public int iUserID;
        public int iMinPoint;
        public int iMaxPoint;
        public int iBasePoint;
        public int iMinTime;
        public int iMaxTime;
        public int iPlayServerID;
        public int iCenterServerID;
        public int iGameID;
        public int iServerTime;
        public byte cError;
    }

    /// <summary>
    /// With no fields of its own, this message serializes to the 3-byte header alone, unlike the
    /// base protocol's KeepAliveDef with its 4 padding bytes.
    /// </summary>
    public class JJCommonKeepAliveMsgDef : JJMsgHeadDef
    {
    }

    public class JJCommonClientResDef : JJMsgHeadDef
    {
        public int iResult;
        [My(128)]
        public string strErrorMsg;
    }

    /// <summary>
    /// 中心服务器数量，后面跟JJClientServerInfoDef
    /// </summary>
    public class JJCenterServerResDef : JJMsgHeadDef
    {
        public int iNum;
    }

    public class JJClientServerInfoDef
    {
        public byte cServerIpOne;
        public byte cServerIpTwo;
        public byte cServerIpThree;
        public byte cServerIpFour;
        public byte cIntranetServerIpOne;
        public byte cIntranetServerIpTwo;
        public byte cIntranetServerIpThree;
        public byte cIntranetServerIpFour;
        /// <summary>
        /// With int ports each record takes 16 bytes (8 address bytes plus two 4-byte ints),
        /// against 12 for SeverInfoDef with its ushort ports, so the two records cannot be read in
        /// place of each other.
        /// </summary>
        public int iPort;
        public int iPort2;
    }

    /// <summary>
    /// 公告
    /// </summary>
    public class CommBullMsgDef : JJMsgHeadDef
    {
        [My(256)]
        public string szContent;
    }
}
