/*
 * Holds one session's settings as public fields: the KEY that pairs a connector with its
 * dispatcher, the announcement connector's KEY, the player's and server's identity values, and the
 * public and intranet addresses of the game and announcement servers.
 */
namespace New.PokerCommon.Model.GlobalData
{
    /// <summary>
    /// 全局参数
    /// </summary>
    public class FactoryGlobalParams
    {
        /// <summary>
        /// 游戏连接器和消息分发器的KEY
        /// </summary>
        public string m_strKey = "";
        /// <summary>
        /// 公告连接器的KEY
        /// </summary>
        public string m_strBullKey = "";

        /// <summary>
        /// Numbers start at 0 and strings at empty, never null, until the caller sets them.
        /// </summary>
        public int m_iUserId;
        public int m_iServerId;
        public int m_iRoomNum;
        public int m_iLoginType;
        public int m_iNowVerType;
        public int m_iBuff;
        public string m_strUserToken = "";
        public string m_strVersionNum = "";

        /// <summary>
        /// 游戏服务器
        /// </summary>
        public string m_strIP = "";
        public uint m_iPort;
        public string m_strIntranetIP = "";
        public uint m_iIntranetPort;

        /// <summary>
        /// 公告服务器端口
        /// </summary>
        public uint m_iBullPort;
        public uint m_iIntranetBullPort;

        /// <summary>
        /// 只设置游戏服务器的地址，公告端口不变
        /// </summary>
        public void SetOnlyGameInfo(string strIP, uint iPort, string strIntranetIP, uint iIntranetPort)
        {
            m_strIP = strIP;
            m_iPort = iPort;
            m_strIntranetIP = strIntranetIP;
            m_iIntranetPort = iIntranetPort;
        }
    }
}
