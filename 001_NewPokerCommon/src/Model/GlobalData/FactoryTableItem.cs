using New.PokerCommon.Model.Msg;

namespace New.PokerCommon.Model.GlobalData  
{
    /// <summary>
    /// 赛桌子
    /// </summary>
    public class FactoryTableItem
    {
        // 下限分数
        public int m_iMinPoint;
        // 上限分数 
        public int m_iMaxPoint;
        //筹码
        public int m_iBasePoint;

        /// <summary>
        /// 最小时间
        /// </summary>
        public int m_iMinTime;
        /// <summary>
        /// 服务器开始下主
        /// </summary>
        public int m_iMaxTime;
        // 服务器id 
        public int m_iServerID;

        //CenterServerID
        public int m_iCenterServerID;
        // 游戏类型  3 fast 1 little
        public int m_iGameType;
        /// <summary>
        /// 星期几
        /// </summary>
        public int m_iWeek;

        //开始时间
        public int m_iBeginTime;
        //结束时间
        public int m_iEndTime;
        /// <summary>
        /// 倍增赛金额
        /// </summary>
        public int m_iBuyCompeteMoney;

        /// <summary>
        /// 服务器时间流程
        /// </summary>
        public int m_iServerTime;

        //开赛人数
        public int m_iCompeteAllNum;
        /// <summary>
        /// 试用金
        /// </summary>
        public int m_iTryoutAmount;

        //买涨买跌的固定领
        public int m_iBuyCompeteRate;

        /// <summary>
        /// 立刻停止的值
        /// </summary>
        public int m_iTryoutAmountLine;

        /// <summary>
        /// 当前扑币场奖励的总扑币数量
        /// </summary>
        public int m_iTodayCompeteAllBonusYB;
        /// <summary>
        /// 记录的扑币数量
        /// </summary>
        public int m_iToalBonusYB;
        /// <summary>
        /// 记录买涨买跌39
        /// </summary>
        public int m_iCompeteJoinMoney;

        /// <summary>
        /// 特殊赛的开始时间 (20130923)
        /// </summary>
        public int m_iSpecialCompeteStart;

        /// <summary>
        /// 此牌桌中道具的总数量上限
        /// </summary>
        public int m_iPropMaxNum;

        /// <summary>
        /// 是否倍增赛多报名 一天报名地10场此标记为1 其余情况为0。
        /// </summary>
        public int m_iIfChoiceMultiple;

        /// <summary>
        /// 猜名次赛是否开始
        /// </summary>
        public int m_iIfStartGuess;

        /// <summary>
        /// 赛制类型， 1--倍增赛  0--猜名次赛
        /// </summary>
        public int m_iCompeteType;

        /// <summary>
        /// 赛制信息：
        ///  倍增赛： 每场的乘数，16-32-64-128-256-512-...
        ///  猜名次赛：猜中名次的奖励，40000-60000-80000-...
        /// </summary>
        public int m_iCompeteInfo;

        /// <summary>
        /// 总的桌子号
        /// </summary>
        public int m_iPlayNum;

        /// <summary>
        /// 特殊的赛制总人数
        /// </summary>
        public int m_iSpecialCompeteNum;

        /// <summary>
        /// 桌子中玩家的数量
        /// </summary>
        public int m_iPlayerNum;

        /// <summary>
        /// Virtual so a subclass table can change the seat count; the constructor sizes both player
        /// arrays from it.
        /// </summary>
        public virtual int GetMaxPlayerNum()
        {
            return 10;
        }

        /// <summary>
        /// Both arrays have one slot per seat, ten by default, indexed 0 to 9.
        /// </summary>
        public FactoryPlayerNode[] m_ArrSPlayers;
        public FactoryPlayerNode[] m_ArrCPlayers;
        /// <summary>
        /// 额外的桌位置人数
        /// </summary>
        public int m_iBonusAllNum;



        public FactoryTableItem()
        {
            // GetMaxPlayerNum is called from the constructor, so an override runs before the
            // subclass's own constructor body and must not rely on fields set there.
            m_ArrSPlayers = new FactoryPlayerNode[GetMaxPlayerNum()];
            m_ArrCPlayers = new FactoryPlayerNode[GetMaxPlayerNum()];
            // Each loop check calls GetMaxPlayerNum again, so an override must return the same
            // value every time or the index can run past the arrays.
            for (int i = 0; i < GetMaxPlayerNum(); i++)
            {
                // New arrays are already all null; this only makes it explicit that an empty seat
                // is null and callers must check each slot before use.
                m_ArrSPlayers[i] = null;
                m_ArrCPlayers[i] = null;
            }
        }
    }
}
