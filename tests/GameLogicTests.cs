/*
 * Drives the poker base-business logic through the Game fixture. Requests sent through BaseSendMsg
 * and JJBaseSendMsg are read back from the virtual server and decoded. Server messages are fed
 * either with Deliver, which queues them and runs a frame, or with Route, which calls the handler
 * at once. Each test checks the global player, table and parameter state in GDUtil, along with the
 * inside messages the recorder captured, by name and payload. Multi-byte fields of the classic
 * protocol are built and compared through BE, in network byte order. Every test disposes its Game,
 * since GDUtil and the dispatchers are shared static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using New.PokerCommon.BaseBusiness;
using New.PokerCommon.Model.GlobalData;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Net;
using New.PokerCommon.Net.JJImpl;
using New.PokerCommon.Util;
using New.PokerUtil;
using Stubs.Servers;
using Xunit;
using static NewPoker.Tests.Game;

namespace NewPoker.Tests
{
    public class GameLogicTests
    {
        [Fact]
        public void BaseSendMsgRequests()
        {
            using (Game game = new Game())
            {
                // p aliases the shared globals the requests read, and each field gets a distinct
                // value so the decoded request shows which one went where.
                FactoryGlobalParams p = GDUtil.globalParams;
                (p.m_iRoomNum, p.m_iLoginType, p.m_iServerId, p.m_strUserToken, p.m_strVersionNum, p.m_iNowVerType, p.m_iBuff) = (3, 2, 77, "tok", "1.2", 1, 9);
                GDUtil.myPlay.m_iTableNumExtra = 4;
                BaseSendMsg.SendAuthenReq("main");
                BaseSendMsg.SendEscapeReq(-2, "main");
                BaseSendMsg.SendKeepAlive("main");
                BaseSendMsg.SendReadyReq("main");
                BaseSendMsg.SendSitDownReq("main");
                BaseSendMsg.SendSitDownReq("main", 6);
                BaseSendMsg.SendTestNet("main");

                AuthenReqDef authen = game.Server.Sent<AuthenReqDef>((int)CommandMsgType.MSG_C2S_AUTHEN_REQ).Single();
                // cNetFlag is never set here and is expected as 0.
                Assert.Equal((3, 2, 0, "tok", "1.2", 1, 9), (authen.cRoomNum, authen.cLoginType, authen.cNetFlag, authen.szUserToken, authen.szVersionNum, authen.cNowVerType, authen.cBuffer));
                // Server and user ids go out in network byte order, so they are compared through
                // BE.
                Assert.Equal((BE(77), BE(USER_ID)), (authen.iServerID, authen.iUserID));
                Assert.Equal(-2, game.Server.Sent<EscapeReqDef>((int)CommandMsgType.MSG_C2S_ESCAPE_REQ).Single().cType);
                Assert.Single(game.Server.Sent<KeepAliveDef>((int)CommandMsgType.MSG_C2C_KEEPALIVE));
                Assert.Single(game.Server.Sent<ReadyReqDef>((int)CommandMsgType.MSG_C2S_READY_REQ));
                // Without a seat argument the sit-down request carries table 0.
                Assert.Equal(new[] { 0, 6 }, game.Server.Sent<SitDownReqDef>((int)CommandMsgType.MSG_C2S_SITDOWN_REQ).Select(r => r.iTableNum));

                TestNetMsgDef first = game.Server.Sent<TestNetMsgDef>((int)CommandMsgType.MSG_C2S_TEST_NET).Single();
                // Milliseconds since the fixed epoch in the code (ticks / 10000), cast to uint;
                // the first probe's iDelayTime must lie within a second of this.
                uint iNow = (uint)((DateTime.Now.Ticks - Convert.ToDateTime("1971-01-01 08:00:00").Ticks) / 10000);
                Assert.Equal((0, 4), (first.cType, first.cTableNumExtra));
                Assert.InRange(iNow - first.iDelayTime, 0u, 1000u);
                // Moving the stored time back by 250 ms means the second request, cType 2, is
                // expected to carry an iDelayTime between 250 and 1250.
                first.iDelayTime -= 250;
                BaseSendMsg.SendTestSecond(first, "main");
                TestNetMsgDef second = game.Server.Sent<TestNetMsgDef>((int)CommandMsgType.MSG_C2S_TEST_NET)[1];
                Assert.Equal((2, 4), (second.cType, second.cTableNumExtra));
                Assert.InRange(second.iDelayTime, 250u, 1250u);
            }
        }

        /// <summary>
        /// Classic multi-byte fields are wrapped in BE, but iServerID, iCenterServerID and
        /// iBuyMonthNum are plain, and the test expects them back unchanged as 7, 8 and 4.
        /// </summary>
        private static AuthenResBaseDef AuthenRes(byte cResult) => new AuthenResBaseDef
        {
            cResult = cResult,
            PlayerInfo = new PlayerInfoDef { iUserID = BE(USER_ID), szNickName = "me", iAmount = BE(3), iMoneyHigh = BE(1u), iMoneyLow = BE(2u), cTableNumExtra = 2, iWinNum = BE(11) },
            iBuyMonthNum = 4,
            iBuyGoldNum = Enumerable.Range(1, 10).ToArray(),
            iBuyRedGemNum = Enumerable.Range(20, 10).ToArray(),
            iMinPoint = BE(100), iMaxPoint = BE(900), iServerID = 7, iCenterServerID = 8, iPropMaxNum = BE(5),
        };

        /// <summary>
        /// Error {message, code}, the clip room {centre server 8, server 7} when stuck, then the bare code.
        /// </summary>
        private static void AssertLoginError(Game game, byte code, bool bStuck)
        {
            Assert.Equal(bStuck ? new[] { "loginAuthencationError", "loginClipRoom", "loginAuthencationErrorDetail" }
                : new[] { "loginAuthencationError", "loginAuthencationErrorDetail" }, game.Names);
            object[] error = (object[])game.Events.Inside[0].Value;
            // Only a non-empty message is required; its wording is not checked.
            Assert.False(string.IsNullOrEmpty((string)error[0]));
            Assert.Equal(code, error[1]);
            Assert.Equal(code, game.Events.Inside.Last().Value);
            if (bStuck) Assert.Equal(new[] { 8, 7 }, game.Events.Inside[1].Value);
        }

        [Fact]
        public void AuthenticationResultStoresPlayerAndTable()
        {
            using (Game game = new Game())
            {
                game.Deliver((int)MSG_TYPE.MSG_AUTHENTICATION_S2C, AuthenRes(0));
                FactoryPlayerNode me = GDUtil.myPlay;
                // Money is high × 2^32 + low: 1 × 4294967296 + 2 = 4294967298.
                Assert.Equal((USER_ID, "me", 3, 4294967298L, 2, 11, 4), (me.m_iUserID, me.m_strNickName, me.m_iAmount, me.m_iMoney, me.m_iTableNumExtra, me.m_iWinNum, me.m_iBuyMonthNum));
                Assert.Equal(Enumerable.Range(1, 10), me.m_iBuyGoldNum);
                Assert.Equal(Enumerable.Range(20, 10), me.m_iBuyRedGemNum);
                FactoryTableItem table = GDUtil.tableItem;
                Assert.Equal((100, 900, 7, 8, 5), (table.m_iMinPoint, table.m_iMaxPoint, table.m_iServerID, table.m_iCenterServerID, table.m_iPropMaxNum));
                Assert.Equal(new[] { BaseGameLogic.LOGIN_AUTHENTICATION_SUCCESS }, game.Names);

                // Codes 1 to 15 plus 99, which lies outside that run; only LOGIN_ERR_POINT_CARD_ME
                // counts as stuck.
                foreach (byte code in Enumerable.Range(1, 15).Select(c => (byte)c).Concat(new byte[] { 99 }))
                {
                    game.Events.Inside.Clear();
                    // Route rather than Deliver, so each response is handled at once, without a
                    // frame.
                    game.Route((int)MSG_TYPE.MSG_AUTHENTICATION_S2C, AuthenRes(code));
                    AssertLoginError(game, code, code == (byte)LOGIN_ERROR.LOGIN_ERR_POINT_CARD_ME);
                }
                // After the loop the events are those of code 99, whose message must contain the
                // number.
                Assert.Contains("99", (string)((object[])game.Events.Inside[0].Value)[0]);
            }
        }

        private static PlayerInfoResExtraDef Player(int iUserID, sbyte cSeat, string name) => new PlayerInfoResExtraDef
        {
            iUserID = BE(iUserID), cTableNumExtra = cSeat, szNickName = name, iMoneyHigh = BE(1u), iMoneyLow = BE(2u), iWinNum = BE(3), iChitMoney = BE(9),
        };

        [Fact]
        public void PlayerInfoNoticeFillsSeats()
        {
            using (Game game = new Game())
            {
                // Seat 2 and money 50 are set first, so the test can see that my entry places the
                // existing myPlay object and leaves its money at 50.
                GDUtil.myPlay.m_iTableNumExtra = 2;
                GDUtil.myPlay.m_iMoney = 50;
                game.Deliver((int)MSG_TYPE.MSG_PLAYER_INFO_NOTICE, new PlayerInfoNoticeDef { cPlayerNum = 3 },
                    Player(USER_ID, 2, "me"), Player(2002, 5, "bob"), Player(3003, 12, "far"));

                FactoryTableItem table = GDUtil.tableItem;
                // m_ArrSPlayers is indexed by the seat in the notice, and m_ArrCPlayers, for these
                // seats, by one lower: 2 goes to 1 and 5 to 4.
                Assert.Same(GDUtil.myPlay, table.m_ArrSPlayers[2]);
                Assert.Same(GDUtil.myPlay, table.m_ArrCPlayers[1]);
                Assert.Equal(50, GDUtil.myPlay.m_iMoney);
                FactoryPlayerNode bob = table.m_ArrSPlayers[5];
                Assert.Equal((2002, "bob", 4294967298L, 3), (bob.m_iUserID, bob.m_strNickName, bob.m_iMoney, bob.m_iWinNum));
                Assert.Same(bob, table.m_ArrCPlayers[4]);
                // m_iPlayerNum takes the notice's count of 3, though the entry at seat 12 is not
                // seated, so only two seats are filled.
                Assert.Equal(3, table.m_iPlayerNum);
                Assert.Equal(2, table.m_ArrSPlayers.Count(p => p != null));
                // Each player raises two events, one with the lower index and one with the
                // notice's seat, and my own events come first.
                Assert.Equal(new object[] { "playerAddCommand", 1, "playerAddServerCommand", 2, "playerAddCommand", 4, "playerAddServerCommand", 5 },
                    game.Events.Inside.SelectMany(kv => new[] { kv.Key, kv.Value }));

                game.Events.Inside.Clear();
                // Eve arrives at bob's seat 5, so bob's remove events come before eve's add
                // events.
                game.Deliver((int)MSG_TYPE.MSG_PLAYER_INFO_NOTICE, new PlayerInfoNoticeDef { cPlayerNum = 2 }, Player(USER_ID, 2, "me"), Player(4004, 5, "eve"));
                Assert.Equal(new object[] { "playerRemoveCommand", 4, "playerRemoveServerCommand", 5, "playerAddCommand", 4, "playerAddServerCommand", 5 },
                    game.Events.Inside.SelectMany(kv => new[] { kv.Key, kv.Value }));
                Assert.Equal("eve", table.m_ArrCPlayers[4].m_strNickName);
            }
        }

        [Fact]
        public void SitDownResult()
        {
            using (Game game = new Game())
            {
                game.Deliver((int)MSG_TYPE.MSG_SITDOWN_RES, new SitDownResDef { cResult = 0, iTableNum = 8, cRoomNum = 3, cTableNumExtra = 4 });
                Assert.Equal((8, 3, 4), (GDUtil.myPlay.m_iTableNum, GDUtil.myPlay.m_iRoomNum, GDUtil.myPlay.m_iTableNumExtra));
                Assert.Same(GDUtil.myPlay, GDUtil.tableItem.m_ArrSPlayers[4]);
                Assert.Equal(BaseGameLogic.USER_SITDOWN_SUCCESS, game.Names.Single());
                // The payload is the seat, as an sbyte.
                Assert.Equal((sbyte)4, game.Events.Inside[0].Value);

                game.Events.Inside.Clear();
                byte[] codes = Enumerable.Range(1, 11).Select(c => (byte)c).Concat(new byte[] { 99 }).ToArray();
                foreach (byte code in codes)
                {
                    game.Route((int)MSG_TYPE.MSG_SITDOWN_RES, new SitDownResDef { cResult = code, cTableNumExtra = 6 });
                }
                Assert.All(game.Names, n => Assert.Equal(BaseGameLogic.USER_SITDOWN_ERROR, n));
                List<string> messages = game.Events.Of(BaseGameLogic.USER_SITDOWN_ERROR).Cast<string>().ToList();
                // Each code, 99 included, yields a different message.
                Assert.Equal(codes.Length, messages.Distinct().Count());
                // The unlisted code 99 ends up with the code itself at the end of its message.
                Assert.EndsWith("99", messages.Last());
                // Failures keep the seat 4 set by the success above, though each response carries
                // 6.
                Assert.Equal(4, GDUtil.myPlay.m_iTableNumExtra);
            }
        }

        [Fact]
        public void ReadyEscapeAndKickOutNotices()
        {
            using (Game game = new Game())
            {
                GDUtil.myPlay.m_iTableNumExtra = 2;
                game.Deliver((int)MSG_TYPE.MSG_PLAYER_INFO_NOTICE, new PlayerInfoNoticeDef { cPlayerNum = 2 }, Player(USER_ID, 2, "me"), Player(2002, 5, "bob"));
                game.Events.Inside.Clear();

                // A notice for seat 12 must not throw; only seat 5's player is marked ready.
                game.Route((int)MSG_TYPE.MSG_READY_NOTICE, new ReadyNoticeDef { cTableNumExtra = 5 });
                game.Route((int)MSG_TYPE.MSG_READY_NOTICE, new ReadyNoticeDef { cTableNumExtra = 12 });
                Assert.Equal(1, GDUtil.tableItem.m_ArrSPlayers[5].m_iIfReady);

                // Escape clears bob from both arrays, then raises a remove with index 4 and
                // escapeNoticeMsg with seat 5.
                game.Route((int)MSG_TYPE.MSG_ESCAPE_NOTICE, new EscapeNoticeDef { iUserID = BE(2002), cTableNumExtra = 5 });
                Assert.Null(GDUtil.tableItem.m_ArrSPlayers[5]);
                Assert.Null(GDUtil.tableItem.m_ArrCPlayers[4]);
                Assert.Equal(new object[] { "playerRemoveCommand", 4, "escapeNoticeMsg", 5 }, game.Events.Inside.SelectMany(kv => new[] { kv.Key, kv.Value }));

                game.Events.Inside.Clear();
                // Kick-out type 12 raises two events, the first with an empty string and the
                // second with an array whose second item is the type; type 3 raises one with a
                // fixed message and the type.
                game.Route((int)MSG_TYPE.MSG_KICK_OUT_SERVER, new KickOutServerDef { cType = 12 });
                game.Route((int)MSG_TYPE.MSG_KICK_OUT_SERVER, new KickOutServerDef { cType = 3 });
                Assert.Equal(Enumerable.Repeat(BaseGameLogic.KICK_OUT_SERVER_MSG_COMMAND, 3), game.Names);
                Assert.Equal("", game.Events.Inside[0].Value);
                Assert.Equal((byte)12, ((object[])game.Events.Inside[1].Value)[1]);
                Assert.Equal(new object[] { "您的金币不足,请回大厅充值!", (byte)3 }, game.Events.Inside[2].Value);
            }
        }

        [Fact]
        public void LatencyTests()
        {
            using (Game game = new Game())
            {
                GDUtil.myPlay.m_iTableNumExtra = 2;
                game.Deliver((int)MSG_TYPE.MSG_PLAYER_INFO_NOTICE, new PlayerInfoNoticeDef { cPlayerNum = 2 }, Player(USER_ID, 2, "me"), Player(2002, 5, "bob"));
                game.Events.Inside.Clear();
                const int TEST_NET = (int)CommandMsgType.MSG_C2S_TEST_NET;

                uint iNow = (uint)((DateTime.Now.Ticks - Convert.ToDateTime("1971-01-01 08:00:00").Ticks) / 10000);
                // A cType 0 probe stamped 300 ms ago must get a cType 2 reply carrying 300 ms or a
                // little more.
                game.Deliver((int)MSG_TYPE.MSG_TEST_SPEED_RES, new TestNetMsgDef { cType = 0, iDelayTime = iNow - 300, cTableNumExtra = 2 });
                TestNetMsgDef second = game.Server.Sent<TestNetMsgDef>(TEST_NET).Single();
                Assert.Equal(2, second.cType);
                Assert.InRange(second.iDelayTime, 300u, 1300u);

                // cType 1 for another seat stores the speed on that player and raises
                // testSpeedRefuse with the seat.
                game.Deliver((int)MSG_TYPE.MSG_TEST_SPEED_RES, new TestNetMsgDef { cType = 1, iDelayTime = 120, cTableNumExtra = 5 });
                Assert.Equal(120, GDUtil.tableItem.m_ArrSPlayers[5].m_iNetSpeed);
                Assert.Equal(new object[] { "testSpeedRefuse", (sbyte)5 }, game.Events.Inside.SelectMany(kv => new[] { kv.Key, kv.Value }));

                Stopwatch watch = Stopwatch.StartNew();
                // cType 1 for my own seat stores the speed, and a new cType 0 probe is expected
                // 3.9 to 6 seconds later.
                game.Deliver((int)MSG_TYPE.MSG_TEST_SPEED_RES, new TestNetMsgDef { cType = 1, iDelayTime = 80, cTableNumExtra = 2 });
                Assert.Equal(80, GDUtil.myPlay.m_iNetSpeed);
                Frames.Until(() => game.Server.Sent<TestNetMsgDef>(TEST_NET).Count == 2, 7000);
                Assert.InRange(watch.ElapsedMilliseconds, 3900, 6000);
                Assert.Equal(0, game.Server.Sent<TestNetMsgDef>(TEST_NET)[1].cType);
            }
        }

        [Fact]
        public void UserPropsAndBullNotice()
        {
            using (Game game = new Game())
            {
                // Prop 5 is expected with count 3 and used 1, and prop 9 with count 1.
                game.Deliver((int)MSG_TYPE.MSG_USER_PROP_RES, new UserPropInfoResDef { iNum = 2 }, new PropInfoDef(5, 3, 1, 0), new PropInfoDef(9, 1, 0, 0));
                Assert.Equal((3, 1, 1), (GDUtil.myPlay.GetPropNum(5), GDUtil.myPlay.GetPropIDInfo(5).iPropUsed, GDUtil.myPlay.GetPropNum(9)));

                game.Deliver((int)MSG_TYPE.MSG_BULL_NONCE, new BullNotice { szContent = "news" });
                // The event payload is the notice object itself.
                Assert.Equal("news", ((BullNotice)game.Events.Of("bullMessage").Single()).szContent);
            }
        }

        [Fact]
        public void JJAuthenticationAndKickOut()
        {
            using (Game game = new Game())
            {
                GDUtil.globalParams.m_iServerId = 77;
                GDUtil.globalParams.m_strUserToken = "tok";
                // The JJ request carries user and server ids as plain values, unlike the classic
                // request, which goes through BE.
                JJBaseSendMsg.SendAuthenReq("main");
                JJAuthenReqDef req = game.Server.Sent<JJAuthenReqDef>((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_REQ).Single();
                Assert.Equal((USER_ID, 77, "tok"), (req.iUserID, req.iServerID, req.szUserToken));

                game.Deliver((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_RE,
                    new JJAuthenResDef { iUserID = 2222, iMinPoint = 10, iMaxPoint = 90, iPlayServerID = 7, iCenterServerID = 8, iGameID = 3 });
                // The JJ response's user id replaces the one the fixture set.
                Assert.Equal(2222, GDUtil.myPlay.m_iUserID);
                Assert.Equal((10, 90, 7, 8, 3), (GDUtil.tableItem.m_iMinPoint, GDUtil.tableItem.m_iMaxPoint, GDUtil.tableItem.m_iServerID, GDUtil.tableItem.m_iCenterServerID, GDUtil.tableItem.m_iGameType));
                Assert.Equal(new[] { JJBaseGameLogic.LOGIN_AUTHENTICATION_SUCCESS }, game.Names);

                foreach (byte code in Enumerable.Range(1, 15).Select(c => (byte)c).Concat(new byte[] { 99 }))
                {
                    game.Events.Inside.Clear();
                    game.Route((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_RE, new JJAuthenResDef { cError = code, iPlayServerID = 7, iCenterServerID = 8 });
                    // The same error events as the classic path; here AUTHEN_ERROR_ALREADY_IN_GAME
                    // is the stuck case.
                    AssertLoginError(game, code, code == (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_ALREADY_IN_GAME);
                }

                game.Events.Inside.Clear();
                game.Route((int)CommandMsgType.MSG_C_KICK_OUT_SERVER, new JJCommonClientResDef { iResult = 5, strErrorMsg = "bye" });
                // The payload is the error text followed by the result code.
                Assert.Equal(new object[] { "bye", 5 }, game.Events.Of(JJBaseGameLogic.KICK_OUT_SERVER_MSG_COMMAND).Single());
            }
        }

        [Fact]
        public void CentreServerListMovesMainAndBulletinConnections()
        {
            // These servers answer nothing; only what they receive is checked.
            Func<byte[], IList<byte[]>> echo = f => new List<byte[]>();
            using (GameServer oldMain = new GameServer(echo), oldBull = new GameServer(echo), newMain = new GameServer(echo), newBull = new GameServer(echo))
            using (Game game = new Game())
            {
                // The bulletin link is expected to end up on this port once the main server list
                // arrives.
                GDUtil.globalParams.m_iBullPort = (uint)newBull.Port;
                // Empty lists in either format only raise notCenterServerNum.
                game.Route((int)MSG_TYPE.MSG_MIDDLE_SERVERNUM_RES, new MiddleSeverNumResDef { iSeverNum = 0 });
                game.Route((int)CommandMsgType.MSG_SC_SEVERNUM_RE, new JJCenterServerResDef { iNum = 0 });
                Assert.Equal(new[] { "notCenterServerNum", "notCenterServerNum" }, game.Names);

                foreach (bool bJJ in new[] { false, true })
                {
                    // For each format, fresh dispatchers replace whatever is registered under main
                    // and bull, and they are first connected to the old servers.
                    SocketDispatcher main = new SocketDispatcher("main", new JJAesDec(), new JJDataPack(), new JJLogicDataPack(), null);
                    SocketDispatcher bull = new SocketDispatcher("bull", new JJAesDec(), new JJDataPack(), new JJLogicDataPack(), null);
                    DispatcherUtil.RegisterDispatcher("main", main);
                    DispatcherUtil.RegisterDispatcher("bull", bull);
                    main.Connect("127.0.0.1", (uint)oldMain.Port, null);
                    bull.Connect("127.0.0.1", (uint)oldBull.Port, null);
                    Frames.Until(() => main.IsConnect() && bull.IsConnect());

                    if (bJJ)
                        game.Route((int)CommandMsgType.MSG_SC_SEVERNUM_RE, new JJCenterServerResDef { iNum = 1 },
                            new JJClientServerInfoDef { cServerIpOne = 127, cServerIpFour = 1, cIntranetServerIpOne = 127, cIntranetServerIpFour = 1, iPort = newMain.Port });
                    else
                        game.Route((int)MSG_TYPE.MSG_MIDDLE_SERVERNUM_RES, new MiddleSeverNumResDef { iSeverNum = BE(1) },
                            new SeverInfoDef { cServerIpOne = 127, cServerIpFour = 1, cIntranetServerIpOne = 127, cIntranetServerIpFour = 1, sServerPort = (ushort)newMain.Port });
                    // The main address and port in the globals must now point at the new server.
                    Assert.Equal(("127.0.0.1", (uint)newMain.Port), (GDUtil.globalParams.m_strIP, GDUtil.globalParams.m_iPort));
                    // Waits until a keep-alive can be sent on each link.
                    Frames.Until(() => main.SendMsg(new JJCommonKeepAliveMsgDef(), 1) > 0);
                    Frames.Until(() => bull.SendMsg(new JJCommonKeepAliveMsgDef(), 1) > 0);
                    // the bulletin commands may add keep-alives on the bulletin link once the main one is up
                    Frames.Until(() => newMain.Received.Count == (bJJ ? 2 : 1) && newBull.Received.Count >= (bJJ ? 2 : 1));
                    Assert.Empty(oldMain.Received);
                    // Closed so the next pass starts from fresh connections.
                    main.Close();
                    bull.Close();
                }
                // Game only removes its own main key, so the bull dispatcher registered above is
                // removed here.
                DispatcherUtil.DestorySocketDispatcher("bull");
            }
        }

        [Fact]
        public void BulletinsAndKeepAlives()
        {
            using (Game game = new Game())
            using (Game bulletin = new Game("bull"))
            {
                // Before any link status arrives, the bulletin game sends nothing.
                Frames.For(200);
                Assert.Empty(bulletin.Server.Received);

                bulletin.Server.PushStatus("socketLinkSuccess");
                Frames.For(300);
                // After socketLinkSuccess, the bulletin link sends two messages of type 1 and the
                // main link sends none.
                Assert.Equal(new[] { 1, 1 }, bulletin.Server.Received.Select(kv => kv.Key));
                Assert.Empty(game.Server.Received);

                // Bulletins come in on the bull game, yet they land in the main game's recorder,
                // the default inside-message handler that the main game registered.
                bulletin.Deliver((int)CommandMsgType.MSG_S2C_BULL, new BullNotice { szContent = "a" });
                bulletin.Deliver((int)CommandMsgType.MSG_SC_BULLETIN, new CommBullMsgDef { szContent = "b" });
                Assert.Equal("a", ((BullNotice)game.Events.Of(BulletGameLogic.BULL_MESSAGE).Single()).szContent);
                Assert.Equal("b", ((CommBullMsgDef)game.Events.Of(JJBulletGameLogic.JJBULL_MESSAGE).Single()).szContent);
            }
        }
    }
}
