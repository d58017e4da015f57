/*
 * Converts seat numbers between the server's 0-based table indexes and client seats, in which seat
 * 1 is the local player. Both directions step one seat at a time from the local player's server
 * seat, GDUtil.myPlay.m_iTableNumExtra, and wrap at GDUtil.tableItem.GetMaxPlayerNum(). They read
 * the current scene's entries, so GDUtil.init must have run for that scene.
 */
using System;

namespace New.PokerCommon.Util
{
    public class DealPlayerDataUtil
    {
        /// <summary>
        /// 将客户端位置转换成服务器端位置
        /// </summary>
        /// <param name="iClientSeat"></param>
        public static int CChangeS(int iClientSeat)
        {
            // For example, with the local player at server seat 3 of 4, client seat 2 gives a
            // change of 1, so 3 steps to 4, which wraps to 0.
            int iCurClientPosition = GDUtil.myPlay.m_iTableNumExtra;
            int iChangeValue = iClientSeat - 1;

            if (iChangeValue == 0)
            {
                // Client seat 1 is always the local player's own server seat.
                return iCurClientPosition;
            }
            else if (iChangeValue > 0)
            {
                for (int i = 0; i < iChangeValue; i++)
                {
                    iCurClientPosition++;
                    if (iCurClientPosition == GDUtil.tableItem.GetMaxPlayerNum())
                    {
                        iCurClientPosition = 0;
                    }
                }
                return iCurClientPosition;
            }
            else
            {
                for (int i = 0; i < Math.Abs(iChangeValue); i++)
                {
                    iCurClientPosition--;
                    if (iCurClientPosition < 0)
                    {
                        // Stepping below 0 wraps to the last seat.
                        iCurClientPosition = GDUtil.tableItem.GetMaxPlayerNum() - 1;
                    }
                }
                return iCurClientPosition;
            }
        }

        /// <summary>
        /// 将服务器端传过来的位置转换成客户端能用的位置
        /// </summary>
        public static int SChangeC(int iServerSeat)
        {
            int iCurClientPosition = GDUtil.myPlay.m_iTableNumExtra;
            int iChangeValue = iCurClientPosition - 1;

            // The local player's own server seat always maps to client seat 1.
            if (iCurClientPosition == iServerSeat)
            {
                return 1;
            }
            else if (iChangeValue > 0)
            {
                // The server seat moves back one step for each seat the local player sits above
                // seat 1. With the local player at seat 3 of 4, server seat 0 goes to -1, wraps to
                // 3, and then steps to 2.
                for (int i = 0; i < iChangeValue; i++)
                {
                    iServerSeat--;
                    if (iServerSeat < 0)
                    {
                        iServerSeat = GDUtil.tableItem.GetMaxPlayerNum() - 1;
                    }
                }
                return iServerSeat;
            }
            else
            {
                // When the local seat is 0 or 1 the shift runs forward, and for seat 1 the loop
                // does not run at all.
                for (int i = 0; i < Math.Abs(iChangeValue); i++)
                {
                    iServerSeat++;
                    if (iServerSeat == GDUtil.tableItem.GetMaxPlayerNum())
                    {
                        iServerSeat = 0;
                    }
                }
                return iServerSeat;
            }
        }
    }
}
