/*
 * Numbers the commands and notices of both protocols, and lists the result codes that
 * authentication and sit-down replies carry.
 */
namespace New.PokerCommon.Model.Msg
{
    /// <summary>
    /// 命令字。CommandMsgType与MSG_TYPE的编号不重复，两种协议的命令注册在同一个KEY下。
    /// </summary>
    public enum CommandMsgType
    {
        /// <summary>
        /// These values travel in JJMsgHeadDef.iMsgType, a UInt16, so any new number must stay
        /// within 0 to 65535 and outside the other enum's range.
        /// </summary>
        MSG_C2C_KEEPALIVE = 1,
        MSG_C2S_AUTHEN_REQ = 2,
        MSG_C2S_ESCAPE_REQ = 3,
        MSG_C2S_READY_REQ = 4,
        MSG_C2S_SITDOWN_REQ = 5,
        MSG_C2S_TEST_NET = 6,
        MSG_S2C_BULL = 7,
        MSG_CS_CONNECT_AUTHENTICATION_REQ = 8,
        MSG_CS_CONNECT_AUTHENTICATION_RE = 9,
        MSG_C_KICK_OUT_SERVER = 10,
        MSG_SC_SEVERNUM_RE = 11,
        MSG_SC_BULLETIN = 12,
    }

    public enum MSG_TYPE
    {
        MSG_AUTHENTICATION_S2C = 101,
        MSG_ESCAPE_NOTICE = 102,
        MSG_KICK_OUT_SERVER = 103,
        MSG_MIDDLE_SERVERNUM_RES = 104,
        MSG_PLAYER_INFO_NOTICE = 105,
        MSG_READY_NOTICE = 106,
        MSG_SITDOWN_RES = 107,
        MSG_TEST_SPEED_RES = 108,
        MSG_USER_PROP_RES = 109,
        MSG_BULL_NONCE = 110,
    }

    /// <summary>
    /// 认证结果
    /// </summary>
    public enum LOGIN_ERROR
    {
        /// <summary>
        /// Members after the first are numbered implicitly, each one above the previous, so
        /// LOGIN_ERR_ROOM_FULL is 1 and LOGIN_ERR_FANSHUI_MAX_MONEY is 15. Adding a member in the
        /// middle renumbers every member after it, and those would then no longer match the result
        /// byte received in replies.
        /// </summary>
        LOGIN_SUCCESS = 0,
        LOGIN_ERR_ROOM_FULL,
        LIGON_ERR_OPERATION,
        LOGIN_ERR_AUTHENTICATE,
        LOGIN_ERR_NO_USER,
        LOGIN_ERR_NO_MONEY,
        LOGIN_ERR_NO_VERSION,
        LOGIN_ERR_MAINTIAN,
        LOGIN_ERR_MAX_MONEY,
        LOGIN_ERR_TABLECLOSE,
        LOGIN_ERR_NO_CENTERMONEY,
        LOGIN_ERR_OTHERPLACE,
        LOGIN_ERR_POINT_CARD_ME,
        LOGIN_ERR_PLAY_OTHERPLACE,
        LOGIN_ERR_NOT_COMMON,
        LOGIN_ERR_FANSHUI_MAX_MONEY,
    }

    /// <summary>
    /// 入座结果
    /// </summary>
    public enum SITDOWN_ERROR
    {
        /// <summary>
        /// Numbered 0 to 11 in order, so SITDOWN_END is 11.
        /// </summary>
        SITDOWN_SUCCESS = 0,
        SITDOWN_ERR_GETSTATUS,
        SITDOWN_ERR_USE_TABLE,
        SITDOWN_ERR_MONITOR,
        SITDOWN_ERR_TRUCK_NO_USER,
        SITDOWN_ERR_TRUCK_USER,
        SITDOWN_ERR_FULL,
        SITDOWN_ERR_SEAT_FULL,
        SITDOWN_MATCH_END,
        SITDOWN_ERR_END,
        SITDOWN_GO,
        SITDOWN_END,
    }

    /// <summary>
    /// 网络测试类型，0是自己收到
    /// </summary>
    public enum TEST_NET_OPERATION
    {
        /// <summary>
        /// Only 0 has a name; any other cType value is left unnamed.
        /// </summary>
        TEST_NET_OPERATION_SELF = 0,
    }

    /// <summary>
    /// JJ认证结果
    /// </summary>
    public enum E_AUTHEN_ERROR_CODE
    {
        /// <summary>
        /// Numbered 0 to 15; Program casts AUTHEN_SUCCESS to byte for JJAuthenResDef.cError, and
        /// every value here fits in a byte.
        /// </summary>
        AUTHEN_SUCCESS = 0,
        AUTHEN_ERROR_FULL,
        AUTHEN_ERROR_FREQUENCY,
        AUTHEN_ERROR_APPROVE,
        AUTHEN_ERROR_NO_RAND_KEY,
        AUTHEN_ERROR_ACCOUNT_MIN,
        AUTHEN_ERROR_VERSION,
        AUTHEN_ERROR_CLOSE,
        AUTHEN_ERROR_MAX_COIN,
        AUTHEN_ERROR_ROOM_CLOSE,
        AUTHEN_ERROR_IN_PROVIDENT_FUND,
        AUTHEN_ERROR_TRIPLE_LOGIN,
        AUTHEN_ERROR_ALREADY_IN_GAME,
        AUTHEN_ERROR_SOCKET_RECORDNOTSAME,
        AUTHEN_ERROR_ACCOUNT_FREEZE,
        AUTHEN_ERROR_COIN_OVERTOP,
    }
}
