/*
 * Defines the base protocol's messages as classes of plain public fields, most inheriting
 * JJMsgHeadDef's version byte and 16-bit type. Field order is wire order, because XConvert writes
 * public fields base class first, in declaration order, with strings and arrays at the fixed size
 * of their My attribute. Several replies carry only a count, and that many records (SeverInfoDef,
 * PlayerInfoResExtraDef, PropInfoDef) follow in the same buffer. The offset overload of
 * XConvert.ToObject moves its offset past each record, so the records can be read one after
 * another.
 */
using System;

namespace New.PokerCommon.Model.Msg
{
    // 基础协议的消息，整数为网络字节序，由BaseSendMsg、BaseGameLogic转换

    /// <summary>
    /// 身份认证请求
    /// </summary>
    public class AuthenReqDef : JJMsgHeadDef
    {
        public byte cRoomNum;
        public byte cLoginType;
        public byte cNetFlag;
        public int iServerID;
        public int iUserID;
        /// <summary>
        /// The field always takes exactly 16 bytes: the UTF-8 text padded with zero bytes, or cut
        /// at 16 when longer; reading stops at the first zero byte.
        /// </summary>
        [My(16)]
        public string szIP;
        [My(64)]
        public string szUserToken;
        /// <summary>
        /// "1.0.0", for example, goes out as 5 bytes followed by 11 zero bytes.
        /// </summary>
        [My(16)]
        public string szVersionNum;
        public byte cNowVerType;
        public byte cBuffer;
    }

    /// <summary>
    /// 逃跑请求
    /// </summary>
    public class EscapeReqDef : JJMsgHeadDef
    {
        public SByte cType;
    }

    public class KeepAliveDef : JJMsgHeadDef
    {
        /// <summary>
        /// The empty string still fills 4 zero bytes, so with the 3-byte header (1-byte version,
        /// 2-byte type) this message is always 7 bytes long.
        /// </summary>
        [My(4)]
        public string szEmpty;
    }

    /// <summary>
    /// 准备请求
    /// </summary>
    public class ReadyReqDef : JJMsgHeadDef
    {
        [My(4)]
        public string szEmpty;
    }

    /// <summary>
    /// 坐下请求
    /// </summary>
    public class SitDownReqDef : JJMsgHeadDef
    {
        public int iTableNum;
    }

    /// <summary>
    /// 网络测试，请求与返回同一结构
    /// </summary>
    public class TestNetMsgDef : JJMsgHeadDef
    {
        public byte cType;
        public UInt32 iDelayTime;
        public SByte cTableNumExtra;
    }

    /// <summary>
    /// 公告
    /// </summary>
    public class BullNotice : JJMsgHeadDef
    {
        /// <summary>
        /// Chinese text takes 3 UTF-8 bytes per character, so at most 85 such characters fit in the
        /// 256 bytes (85 × 3 = 255).
        /// </summary>
        [My(256)]
        public string szContent;
    }

    /// <summary>
    /// 玩家信息
    /// </summary>
    public class PlayerInfoDef
    {
        /// <summary>
        /// This record has no message header because it travels inside other messages;
        /// AuthenResBaseDef carries it inline as a field.
        /// </summary>
        public int iUserID;
        [My(32)]
        public string szNickName;
        public SByte cVipType;
        public SByte cIconNum;
        public SByte cSeeTableNumExtra;
        public byte cIfReady;
        public int iAreaID;
        [My(32)]
        public string szAreaName;
        public byte cLoginType;
        public int iAmount;
        public uint iMoneyHigh;
        public uint iMoneyLow;
        public byte cTableNum;
        public SByte cTableNumExtra;
        public int iWinNum;
        public int iLostNum;
        public int iIntegral;
        public int iExpTime;
        public int iBuffA0;
        public int iBuffA1;
        public int iBuffA2;
        public int iBuffB0;
        public int iBuffB1;
        public int iBuffB2;
    }

    /// <summary>
    /// 玩家信息通知里的每个玩家
    /// </summary>
    public class PlayerInfoResExtraDef : PlayerInfoDef
    {
        /// <summary>
        /// Subclass fields are written after every base field, so iChitMoney follows iBuffB2 on the
        /// wire.
        /// </summary>
        public int iChitMoney;
    }

    /// <summary>
    /// 身份认证返回
    /// </summary>
    public class AuthenResBaseDef : JJMsgHeadDef
    {
        public byte cResult;
        /// <summary>
        /// Written inline; if it is null, XConvert writes a newly constructed PlayerInfoDef with
        /// its default field values.
        /// </summary>
        public PlayerInfoDef PlayerInfo;
        public int iBuyMonthNum;
        /// <summary>
        /// Always 10 ints, or 40 bytes: a shorter or null array is padded with zeros, a longer one
        /// is cut to its first 10, and reading always gives length 10.
        /// </summary>
        [My(10)]
        public int[] iBuyGoldNum;
        [My(10)]
        public int[] iBuyRedGemNum;
        public int iMinPoint;
        public int iMaxPoint;
        public int iBasePoint;
        public int iMinTime;
        public int iMaxTime;
        public int iServerID;
        public int iCenterServerID;
        public int iGameType;
        public int iServerTime;
        public int iPropMaxNum;
        public int iIfChoiceMultiple;
    }

    /// <summary>
    /// 逃跑通知
    /// </summary>
    public class EscapeNoticeDef : JJMsgHeadDef
    {
        public int iUserID;
        public int iExpTime;
        public SByte cTableNumExtra;
    }

    /// <summary>
    /// 强制退出
    /// </summary>
    public class KickOutServerDef : JJMsgHeadDef
    {
        public byte cType;
    }

    /// <summary>
    /// 中心服务器数量，后面跟SeverInfoDef
    /// </summary>
    public class MiddleSeverNumResDef : JJMsgHeadDef
    {
        public int iSeverNum;
    }

    public class SeverInfoDef
    {
        public byte cServerIpOne;
        public byte cServerIpTwo;
        public byte cServerIpThree;
        public byte cServerIpFour;
        public byte cIntranetServerIpOne;
        public byte cIntranetServerIpTwo;
        public byte cIntranetServerIpThree;
        public byte cIntranetServerIpFour;
        public ushort sServerPort;
        public ushort sIntranetServerPort;
    }

    /// <summary>
    /// 玩家信息通知，后面跟cPlayerNum个PlayerInfoResExtraDef
    /// </summary>
    public class PlayerInfoNoticeDef : JJMsgHeadDef
    {
        /// <summary>
        /// A byte, so one notice lists at most 255 players.
        /// </summary>
        public byte cPlayerNum;
    }

    public class ReadyNoticeDef : JJMsgHeadDef
    {
        public SByte cTableNumExtra;
    }

    /// <summary>
    /// 入座返回
    /// </summary>
    public class SitDownResDef : JJMsgHeadDef
    {
        public byte cResult;
        public int iTableNum;
        public byte cRoomNum;
        public SByte cTableNumExtra;
    }

    /// <summary>
    /// 道具信息，后面跟iNum个PropInfoDef
    /// </summary>
    public class UserPropInfoResDef : JJMsgHeadDef
    {
        public uint iNum;
    }

    public class PropInfoDef
    {
        public int iPropID;
        public int iPropNum;
        public int iPropUsed;
        public int iPropTime;

        /// <summary>
        /// XConvert builds each object it reads with Activator.CreateInstance, which needs this
        /// parameterless constructor; without it, reading PropInfoDef would throw, since the other
        /// constructor exists.
        /// </summary>
        public PropInfoDef()
        {
        }

        public PropInfoDef(int iPropID, int iPropNum, int iPropUsed, int iPropTime)
        {
            this.iPropID = iPropID;
            this.iPropNum = iPropNum;
            this.iPropUsed = iPropUsed;
            this.iPropTime = iPropTime;
        }
    }
}
