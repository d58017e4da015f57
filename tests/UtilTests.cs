/*
 * Tests global data and helpers without real sockets. They cover GDUtil's per-scene player, table
 * and params with optional carry-over, prop counting on FactoryPlayerNode, seat mapping between
 * server and client order, key routing in InsideMsgUtil and DispatcherUtil, command discovery by
 * namespace, and TimeUtil. SyncPlayer and SixSeatTable are passed to GDUtil.init to show that it
 * builds the requested types and hands the previous scene's name to ISyncData.SyncData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using New.PokerCommon.BaseBusiness;
using New.PokerCommon.Model.GlobalData;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Net;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Util;
using New.PokerUtil;
using Xunit;

namespace NewPoker.Tests
{
    /// <summary>
    /// Keeps the scene name given to SyncData; the test expects "lobby" when init moves from lobby
    /// to room.
    /// </summary>
    public class SyncPlayer : FactoryPlayerNode, ISyncData
    {
        public string m_strFrom;
        public void SyncData(string strSceneName) => m_strFrom = strSceneName;
    }

    public class SixSeatTable : FactoryTableItem
    {
        /// <summary>
        /// Six seats here; the test expects m_ArrCPlayers sized from this value, against ten seats
        /// for the default table.
        /// </summary>
        public override int GetMaxPlayerNum() => 6;
    }

    public class UtilTests
    {
        /// <summary>
        /// init with false builds fresh data for a scene; with true it reuses what that scene
        /// stored before, as the user ID 5 and the same globalParams on returning to lobby show.
        /// </summary>
        [Fact]
        public void GDUtilKeepsDataPerScene()
        {
            GDUtil.init(null, null, null, false, "lobby");
            Assert.Equal(typeof(FactoryPlayerNode), GDUtil.myPlay.GetType());
            Assert.Equal(10, GDUtil.tableItem.m_ArrSPlayers.Length);
            GDUtil.myPlay.m_iUserID = 5;
            FactoryGlobalParams lobbyParams = GDUtil.globalParams;

            GDUtil.init(typeof(SyncPlayer), typeof(SixSeatTable), null, true, "room");
            Assert.Equal("lobby", ((SyncPlayer)GDUtil.myPlay).m_strFrom);
            Assert.Equal(6, GDUtil.tableItem.m_ArrCPlayers.Length);
            Assert.Equal(typeof(SyncPlayer), GDUtil.getPlayerType());
            FactoryTableItem table = GDUtil.tableItem;
            GDUtil.ResetTableItem();
            GDUtil.ResetMyPlay();
            // ResetTableItem makes a new instance of the scene's registered table type rather than
            // a default table.
            Assert.NotSame(table, GDUtil.tableItem);
            Assert.IsType<SixSeatTable>(GDUtil.tableItem);
            Assert.IsType<SyncPlayer>(GDUtil.myPlay);

            GDUtil.init(null, null, null, true, "lobby");
            Assert.Equal(5, GDUtil.myPlay.m_iUserID);
            Assert.Same(lobbyParams, GDUtil.globalParams);
            Assert.Equal(typeof(FactoryPlayerNode), GDUtil.getPlayerType());
            GDUtil.ResetTableItem();
            Assert.IsType<FactoryTableItem>(GDUtil.tableItem);
            // Both scene names remain keys in myPlayAll.
            Assert.Equal(2, new[] { "lobby", "room" }.Count(GDUtil.myPlayAll.ContainsKey));
            // Null types for room, even with true, give a FactoryPlayerNode rather than the
            // SyncPlayer stored there earlier.
            GDUtil.init(null, null, null, true, "room");
            Assert.IsType<FactoryPlayerNode>(GDUtil.myPlay);
            GDUtil.init(null, null, null, false, "lobby");
            // false for lobby drops the kept data: the user ID is back to 0 and globalParams is a
            // new object.
            Assert.Equal(0, GDUtil.myPlay.m_iUserID);
            Assert.NotSame(lobbyParams, GDUtil.globalParams);
        }

        [Fact]
        public void PlayerProps()
        {
            FactoryPlayerNode player = new FactoryPlayerNode();
            // Adding to an existing prop ID sums the counts (3 + 2 = 5) but keeps the first used
            // and time values (1, 100); a negative count returns false and stores nothing.
            Assert.True(player.AddProp(5, 3, 1, 100));
            Assert.True(player.AddProp(5, 2, 9, 9));
            Assert.False(player.AddProp(6, -1, 0, 0));
            Assert.Equal((5, 1, 100), (player.GetPropNum(5), player.GetPropIDInfo(5).iPropUsed, player.GetPropIDInfo(5).iPropTime));
            Assert.Null(player.GetPropIDInfo(6));

            // 5 - 2 leaves 3. A negative amount or an unknown ID changes nothing, and using
            // exactly the remaining 3 removes the entry.
            player.UseProp(5, 2);
            Assert.Equal(3, player.GetPropNum(5));
            player.UseProp(5, -1);
            player.UseProp(7, 1);
            Assert.Equal(3, player.GetPropNum(5));
            player.UseProp(5, 3);
            Assert.Null(player.GetPropIDInfo(5));
            player.AddProp(6, 2, 0, 0);
            // Using 5 of 2 leaves GetPropNum reporting 0.
            player.UseProp(6, 5);
            Assert.Equal(0, player.GetPropNum(6));
            player.AddProp(8, 1, 0, 0);
            player.ClearUserProp();
            Assert.Empty(player.m_dicUserProp);
        }

        [Fact]
        public void SeatsMapBothWays()
        {
            GDUtil.init(null, null, null, false, "seats");
            // For each own seat from 0 to 9, held in m_iTableNumExtra, SChangeC must map that seat
            // to client seat 1, map all ten seats to a permutation of 0 to 9, and be undone by
            // CChangeS.
            for (int iOwnSeat = 0; iOwnSeat < 10; iOwnSeat++)
            {
                GDUtil.myPlay.m_iTableNumExtra = iOwnSeat;
                int[] clientSeats = Enumerable.Range(0, 10).Select(DealPlayerDataUtil.SChangeC).ToArray();
                Assert.Equal(1, clientSeats[iOwnSeat]);
                Assert.Equal(Enumerable.Range(0, 10), clientSeats.OrderBy(c => c));
                Assert.Equal(Enumerable.Range(0, 10), clientSeats.Select(DealPlayerDataUtil.CChangeS));
            }
        }

        [Fact]
        public void RoutingHelpers()
        {
            Recorder recorder = new Recorder("rec");
            InsideMsgUtil.RegisterHandleMsgDispatcher(recorder);
            // cType 3 is expected as the four bytes 0,0,0,3, and the items of a list are
            // serialized back to back.
            InsideMsgUtil.SendNetMsg(7, new KickOutServerDef { cType = 3 }, "rec");
            InsideMsgUtil.SendNetMsg(8, new List<object> { new KickOutServerDef { cType = 1 }, new ReadyNoticeDef { cTableNumExtra = 2 } }, "rec");
            Assert.Equal(new[] { 7, 8 }, recorder.Net.Select(kv => kv.Key));
            Assert.Equal(new byte[] { 0, 0, 0, 3 }, recorder.Net[0].Value);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 2 }, recorder.Net[1].Value);

            VirtualServer server = new VirtualServer();
            SingleDispatcher single = new SingleDispatcher(server);
            // Registering as the default makes "single" the target of SendMsg calls that name no
            // key.
            DispatcherUtil.RegisterDefaultDispatcher("single", single);
            // Connect succeeds at once, and the link status can be read without stepping frames.
            Assert.True(single.Connect("127.0.0.1", 1, null));
            Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, single.GetSocketStatus().m_strMsgType);
            DispatcherUtil.SendMsg(1, new KickOutServerDef { cType = 4 });
            DispatcherUtil.SendMsg(2, new List<object> { new KickOutServerDef { cType = 5 }, new KickOutServerDef { cType = 6 } });
            DispatcherUtil.SendOtherMsg(3, new KickOutServerDef { cType = 7 }, "x", 1, 1, "single");
            // An unknown key sends nothing, so the server holds only types 1, 2 and 3.
            DispatcherUtil.SendMsg(4, new KickOutServerDef(), "unknown");
            Assert.Equal(new[] { 1, 2, 3 }, server.Received.Select(kv => kv.Key));
            Assert.Equal(new byte[] { 0, 0, 0, 5, 0, 0, 0, 6 }, server.Received[1].Value);
            // Push queues a message that GetMsg then returns with its type and body.
            server.Push(9, new KickOutServerDef { cType = 8 });
            Decompression msg = single.GetMsg();
            Assert.Equal((9, 8), (msg.iMsgType, XConvert.ToObject<KickOutServerDef>(msg.pMsg).cType));

            Assert.Null(DispatcherUtil.GetDispatcher("unknown"));
            DispatcherUtil.DestorySocketDispatcher("single");
            Assert.Null(DispatcherUtil.GetDispatcher("single"));

            // One instance of each command class in the namespace is expected; the list is sorted
            // by name because the test does not depend on discovery order.
            Assert.Equal(new[] { typeof(BaseGameLogic), typeof(BulletGameLogic), typeof(JJBaseGameLogic), typeof(JJBulletGameLogic) },
                CommandGetterUtil.GetCommand("New.PokerCommon.BaseBusiness").Select(c => c.GetType()).OrderBy(t => t.Name));
            Assert.Empty(CommandGetterUtil.GetMediator("New.PokerCommon.BaseBusiness"));
            Assert.Empty(CommandGetterUtil.GetCommand("Nowhere"));

            DateTime now = DateTime.Now;
            // 15000 ticks is 1.5 ms; the test expects 2 forward and -2 with the arguments swapped,
            // so the sign follows the argument order.
            Assert.Equal(2, TimeUtil.differenceTime(now, now.AddTicks(15000)));
            Assert.Equal(-2, TimeUtil.differenceTime(now.AddTicks(15000), now));
        }
    }
}
