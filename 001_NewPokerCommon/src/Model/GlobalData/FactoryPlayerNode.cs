using System;
using System.Collections.Generic;
using System.Net.Sockets;
using New.PokerCommon.Model.Msg;

namespace New.PokerCommon.Model.GlobalData
{
    /// <summary>
    /// 玩家
    /// </summary>
    public class FactoryPlayerNode
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public int m_iUserID;
        /// <summary>
        /// VIP类型： 大于0：包月VIP 小于0：赛制vip
        /// </summary>
        public int m_iVipType;
        /// <summary>
        /// 额外的观战号码
        /// </summary>
        public int m_iSeeTableNumExtra;
        /// <summary>
        /// 准备标记
        /// </summary>
        public int m_iIfReady;
        /// <summary>
        /// 放弃标记
        /// </summary>
        public int m_iIfAbandon;
        /// <summary>
        /// 场次[0-9]
        /// </summary>
        public int m_iAreaID;
        /// <summary>
        /// 玩家退出状态
        /// </summary>
        public int m_iLoginType;
        /// <summary>
        /// 人数
        /// </summary>
        public int m_iAmount;
        /// <summary>
        /// 玩家的钱数
        /// </summary>
        public long m_iMoney;
        /// <summary>
        /// 座位号
        /// </summary>
        public int m_iTableNum;
        /// <summary>
        /// 额外的座位号
        /// </summary>
        public int m_iTableNumExtra;
        /// <summary>
        /// 胜场 
        /// </summary>
        public int m_iWinNum;
        /// <summary>
        /// 负场
        /// </summary>
        public int m_iLostNum;
        /// <summary>
        /// 惩罚场数
        /// </summary>
        public int m_iPunishNum;
        /// <summary>
        /// 积分
        /// </summary>
        private int _m_iIntegral;
        /// <summary>
        /// Plain pass-through over the backing field; no range check is applied to the score.
        /// </summary>
        public int m_iIntegral
        {
            get { return _m_iIntegral; }
            set { _m_iIntegral = value; }
        }
       
        /// <summary>
        /// 经验时间
        /// </summary>
        public int m_iExpTime;
        /// <summary>
        /// 上旁观时间
        /// </summary>
        public int m_iBuffA0;
        /// <summary>
        /// 兑换翻倍卡卡
        /// </summary>
        public int m_iBuffA1;
        /// <summary>
        /// 复活卡
        /// </summary>
        public int m_iBuffA2;
        /// <summary>
        /// 上下旁观时间
        /// </summary>
        public int m_iBuffB0;
        /// <summary>
        /// 翻倍卡
        /// </summary>
        public int m_iBuffB1;
        /// <summary>
        /// 强力复活卡
        /// </summary>
        public int m_iBuffB2;
        /// <summary>
        /// 聊天标记 
        /// </summary>
        public int m_iCompeteAmount;

        /// <summary>
        /// 房间玩家编号
        /// </summary>
        public int m_iRoomNum;
        /// <summary>
        /// 网速
        /// </summary>
        public int m_iNetSpeed;
        /// <summary>
        /// 积分
        /// </summary>
        public int m_iBankIntegral;
        /// <summary>
        /// 已获取
        /// </summary>
        public int m_iCurrentGetNum;
        public int m_iNowExpectNum;

        /// <summary>
        /// Kept separate from m_strNickName2; both start empty rather than null, so string calls on
        /// them are safe before data arrives.
        /// </summary>
        public String m_strNickName = "";
        /// <summary>
        /// 玩家昵称
        /// </summary>
        public String m_strNickName2 = "";
        /// <summary>
        /// 玩家头像
        /// </summary>
        public int m_iIconNum = -1;
        /// <summary>
        /// 地区名称
        /// </summary>
        public String m_strAreaName = "";

        /// <summary>
        /// 扑币数
        /// </summary>
        public uint m_iPokerMoney;

        /// <summary>
        /// 购买到期时间
        /// </summary>
        public int m_iBuyMonthNum;

        /// <summary>
        /// 此玩家有的道具s
        /// </summary>
        public Dictionary<int, PropInfoDef> m_dicUserProp = new Dictionary<int, PropInfoDef>();

        /// <summary>
        /// 记录玩家在哪些筹码场购买过黄金筹码（扑蛋神奇的金锤活动）
        /// </summary>
        public int[] m_iBuyGoldNum = new int[10];

        /// <summary>
        /// 记录玩家在哪些筹码场购买过红宝筹码（扑蛋神奇的金锤活动）
        /// </summary>
        public int[] m_iBuyRedGemNum = new int[10];

        /// <summary>
        /// 增加道具个数
        /// </summary>
        public bool AddProp(int iPropID, int iPropNum, int iPropUsed, int iPropTime)
        {
            // Negative counts are rejected and logged instead of being treated as removal; zero
            // passes and still creates an empty entry for an unseen id.
            if (iPropNum < 0)
            {
                UnityEngine.Debug.Log(string.Format("AddProp error iPropID[{0}] iPropNum[{1}]", iPropID, iPropNum));
                return false;
            }
            if (!m_dicUserProp.ContainsKey(iPropID))
            {
                // Creates the entry only when missing, so the count below is always applied to an
                // entry that exists.
                m_dicUserProp[iPropID] = new PropInfoDef(iPropID, 0, iPropUsed, iPropTime);
            }
            // A fresh entry starts at zero here, so a new prop ends up with exactly iPropNum; for
            // an existing entry the used and time arguments are ignored and only the count grows.
            m_dicUserProp[iPropID].iPropNum += iPropNum;
            return true;
        }

        /// <summary>
        /// 使用道具
        /// </summary>
        public void UseProp(int iPropID, int iPropNum)
        {
            // A negative amount would add to the count, so it is logged and ignored.
            if (iPropNum < 0)
            {
                UnityEngine.Debug.Log(string.Format("UseProp error iPropID[{0}] iPropNum[{1}]", iPropID, iPropNum));
                return;
            }
            if (!m_dicUserProp.ContainsKey(iPropID))
            {
                // Using a prop the player never had is logged and does nothing; no entry is
                // created.
                UnityEngine.Debug.Log(string.Format("UseProp not find iPropID[{0}] iPropNum[{1}]", iPropID, iPropNum));
                return;
            }
            // Strictly greater keeps at least one left; using exactly the held amount, or more,
            // removes the entry entirely rather than leaving zero or a negative count.
            if (m_dicUserProp[iPropID].iPropNum > iPropNum)
            {
                m_dicUserProp[iPropID].iPropNum -= iPropNum;
            }
            else
            {
                // Removal means later lookups see the prop as absent: GetPropIDInfo gives null and
                // GetPropNum gives 0.
                m_dicUserProp.Remove(iPropID);
            }
        }

        /// <summary>
        /// 得到道具ID信息
        /// </summary>
        public PropInfoDef GetPropIDInfo(int iPropID)
        {
            // Callers must check for null, since a missing id is not added to the dictionary.
            if (!m_dicUserProp.ContainsKey(iPropID))
            {
                return null;
            }
            return m_dicUserProp[iPropID];
        }

        /// <summary>
        /// 得到道具个数
        /// </summary>
        public int GetPropNum(int iPropID)
        {
            // Absent props report 0, so callers cannot tell an unknown id from one that was used
            // up.
            if (!m_dicUserProp.ContainsKey(iPropID))
                return 0;
            return m_dicUserProp[iPropID].iPropNum;
        }

        /// <summary>
        /// 清空道具
        /// </summary>
        public void ClearUserProp()
        {
            // Drops every entry; counts are not kept, so any later AddProp starts again from zero.
            m_dicUserProp.Clear();
        }
    }
}
