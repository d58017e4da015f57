/*
 * Exercises HttpDispatcher end to end against a local HttpGameServer. Messages sent through
 * DispatcherUtil or SendMsg go out as GET requests whose query holds the packed message, and each
 * server reply comes back either as a message or as a socket status. Every dispatcher is built by
 * NewDispatcher, which shares one HttpDataPackDefault with the helpers, so handlers can pack and
 * unpack exactly as the dispatcher does. The tests pin these behaviours: one request at a time,
 * retries and the backup URL, timeouts, bad bodies, the message lock, host switching, the Dplus
 * host lookup with its fallbacks, and how CSimpleHttp reads bodies, redirects and errors.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Net;
using New.PokerCommon.Net.HttpImpl;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Net.JJImpl;
using New.PokerCommon.Util;
using New.PokerUtil;
using Stubs.Servers;
using UnityEngine;
using Xunit;

namespace NewPoker.Tests
{
    public class HttpDispatcherTests
    {
        /// <summary>
        /// Shared by NewDispatcher, Answer and the handlers, so a body packed here is one the
        /// dispatcher can unpack, and the reverse.
        /// </summary>
        private static readonly HttpDataPackDefault s_pack = new HttpDataPackDefault();

        /// <summary>
        /// Registers under "http", the name later passed to DispatcherUtil.SendOtherMsg, so those
        /// sends reach this dispatcher; bUseDPlus decides whether Connect first asks a Dplus server
        /// for the host.
        /// </summary>
        private static HttpDispatcher NewDispatcher(GameObject go, bool bUseDPlus)
        {
            HttpDispatcher dispatcher = go.AddComponent<HttpDispatcher>();
            dispatcher.Init("http", new HttpAesDecDefault(1), s_pack, new JJLogicDataPack(), null);
            dispatcher.m_bUseDPlus = bUseDPlus;
            DispatcherUtil.RegisterDispatcher("http", dispatcher);
            return dispatcher;
        }

        private static string Answer(object msg) => s_pack.Pack(XConvert.ToByte(msg));

        /// <summary>
        /// Keeps what follows the first '?', e.g. "/game?AB12&amp;o=1" gives "AB12&amp;o=1"; with
        /// no '?', IndexOf gives -1 and the whole path is kept.
        /// </summary>
        private static string Hex(string pathAndQuery) => pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1);

        [Fact]
        public void RequestsGoOneAtATimeAndAnswersComeBack()
        {
            // The handler raises iInFlight on entry and lowers it before answering, and
            // iMaxInFlight keeps the peak, so any overlap between requests would push it above 1.
            int iInFlight = 0, iMaxInFlight = 0;
            using (HttpGameServer server = new HttpGameServer(path =>
            {
                iMaxInFlight = Math.Max(iMaxInFlight, Interlocked.Increment(ref iInFlight));
                // The 100 ms pause keeps each request open long enough that a second one sent
                // alongside it would be counted.
                Thread.Sleep(100);
                // Split('&')[0] drops extra data such as "&o=2", leaving only the packed message.
                KickOutServerDef req = XConvert.ToObject<KickOutServerDef>(s_pack.unPack(Hex(path).Split('&')[0]));
                Interlocked.Decrement(ref iInFlight);
                // The reply multiplies cType by 10, so answers 10, 20 and 30 can be matched to
                // requests 1, 2 and 3.
                return Tuple.Create(200, Answer(new KickOutServerDef { cType = (byte)(req.cType * 10) }));
            }))
            {
                GameObject go = new GameObject("http");
                HttpDispatcher dispatcher = NewDispatcher(go, false);
                Assert.True(dispatcher.Connect(server.Url + "/game?", ""));
                Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, dispatcher.GetSocketStatus().m_strMsgType);
                // a URL holding "192.168" skips the Dplus lookup even when it is on
                GameObject other = new GameObject("http2");
                // This dispatcher is neither initialised nor registered; only its link status is
                // checked.
                HttpDispatcher local = other.AddComponent<HttpDispatcher>();
                local.Connect(server.Url + "/192.168/game?", "");
                Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, local.GetSocketStatus().m_strMsgType);

                for (byte i = 1; i <= 3; i++)
                {
                    // Types 21 to 23 each carry their own extra data, "&o=1" to "&o=3", which is
                    // appended after the packed message in the query.
                    DispatcherUtil.SendOtherMsg(20 + i, new KickOutServerDef { cType = i }, "&o=" + i, 10, 5, "http");
                }
                Decompression[] answers = { Net.NextMsg(dispatcher), Net.NextMsg(dispatcher), Net.NextMsg(dispatcher) };

                string stamped = s_pack.Pack(Wire.Stamp(new KickOutServerDef { cType = 1 }, 21));
                Assert.StartsWith("GET /game?" + stamped + "&o=1 HTTP/1.1", server.Requests[0]);
                // IndexOf('&') finds the extra data in each request line, so this checks that
                // requests reached the server in sending order.
                Assert.Equal(new[] { "&o=1", "&o=2", "&o=3" }, server.Requests.Select(r => r.Substring(r.IndexOf('&'), 4)));
                // A peak of 1 shows the dispatcher waited for each answer before sending the next
                // request.
                Assert.Equal(1, iMaxInFlight);
                // Each answer carries the type of the request it answered, though the reply body
                // holds no type.
                Assert.Equal(new[] { 21, 22, 23 }, answers.Select(a => a.iMsgType));
                Assert.Equal(new[] { 10, 20, 30 }, answers.Select(a => (int)XConvert.ToObject<KickOutServerDef>(a.pMsg).cType));
                UnityEngine.Object.Destroy(go);
                UnityEngine.Object.Destroy(other);
            }
        }

        [Fact]
        public void ErrorsRetriesBackupTimeoutAndLock()
        {
            // Captured by the handler and changed later, so each send can be given a different
            // body.
            string strBody = "";
            using (HttpGameServer server = new HttpGameServer(path =>
            {
                // "/slow" answers only after 4000 ms; "/fail" and "/bak" always answer 500.
                if (path.StartsWith("/slow")) Thread.Sleep(4000);
                return Tuple.Create(path.StartsWith("/fail") || path.StartsWith("/bak") ? 500 : 200, strBody);
            }))
            {
                GameObject go = new GameObject("http");
                HttpDispatcher dispatcher = NewDispatcher(go, false);

                dispatcher.Connect("http://localhost:" + server.Port + "/fail?", server.Url + "/bak?");
                // The link status is read and dropped here, as after each Connect or ChangeConnect
                // below, so that Net.NextStatus afterwards gives the status of the send.
                dispatcher.GetSocketStatus();
                DispatcherUtil.SendOtherMsg(5, new KickOutServerDef(), "&o=5", 10, 2, "http");
                // Once every attempt has failed, the dispatcher reports SOCKET_NOT_LINK, with
                // details naming request type 5 and the HTTP status.
                SocketStatusInfo status = Net.NextStatus(dispatcher);
                Assert.Equal(SocketStatusInfo.SOCKET_NOT_LINK, status.m_strMsgType);
                SocketDetailInfo detail = (SocketDetailInfo)status.m_content;
                Assert.Equal(5, detail.reqType);
                Assert.Contains("500", detail.reqHttpStatus);
                // Substring(4, 5) of "GET /fail?..." is "/fail", and of "GET /bak?..." is "/bak?";
                // three tries on the main URL come before a single backup request.
                Assert.Equal(new[] { "/fail", "/fail", "/fail", "/bak?" }, server.Requests.Select(r => r.Substring(4, 5)));
                // the backup request keeps the extra data and names the main host
                Assert.EndsWith("&o=5", server.Requests[3].Split(' ')[1]);
                Assert.Contains("\r\nHost: localhost\r\n", server.Requests[3]);

                dispatcher.ChangeConnect(server.Url + "/slow?", "");
                dispatcher.GetSocketStatus();
                DispatcherUtil.SendOtherMsg(6, new KickOutServerDef(), "", 1, 0, "http");
                status = Net.NextStatus(dispatcher);
                // The slow path outlasts the wait for this send, so the error content is the
                // dispatcher's timeout text and reqType is the sent type, 6.
                Assert.Equal(("连接超时", 6), (((SocketDetailInfo)status.m_content).errorContent, ((SocketDetailInfo)status.m_content).reqType));

                dispatcher.ChangeConnect(server.Url + "/ok?", "");
                dispatcher.GetSocketStatus();
                // ToArray forces the lazy Select, so for each body strBody is set, the send goes
                // out, and its status is read before the next body is set.
                SocketStatusInfo[] statuses = new[] { "", "XYZ", "FF01" }.Select(body =>
                {
                    strBody = body;
                    dispatcher.SendMsg(new KickOutServerDef(), 7);
                    return Net.NextStatus(dispatcher);
                }).ToArray();
                // An empty body and one that does not unpack give socketError statuses with
                // different texts, while "FF01" yields a BaseErrorInfo whose data is the bytes 255
                // and 1.
                Assert.Equal(new[] { "socketError", "socketError", BaseErrorInfo.BASE_ERROR_INFO }, statuses.Select(st => st.m_strMsgType));
                Assert.Equal(new[] { "数据为空 ", "数据非法 " }, statuses.Take(2).Select(st => ((SocketDetailInfo)st.m_content).errorContent));
                Assert.Equal(new byte[] { 255, 1 }, ((BaseErrorInfo)statuses[2].m_content).data);

                int iCount = server.Requests.Count;
                dispatcher.LockMsg();
                // While locked, the message is held and no request reaches the server.
                dispatcher.SendMsg(new KickOutServerDef(), 8);
                Frames.For(300);
                Assert.Equal(iCount, server.Requests.Count);
                dispatcher.UnlockMsg();
                // The held message goes out after UnlockMsg; its status is taken here so it does
                // not leak into the next step.
                Frames.Until(() => server.Requests.Count == iCount + 1);
                Net.NextStatus(dispatcher);

                // after a ChangeConnect no request goes to the old host, in any second
                dispatcher.Connect("http://old-host.invalid:" + server.Port + "/ok?", "");
                dispatcher.ChangeConnect(server.Url + "/ok?", "");
                // Two reads, one for each of the two links made just above.
                dispatcher.GetSocketStatus();
                dispatcher.GetSocketStatus();
                for (int i = 0; i < 3; i++)
                {
                    // strBody still holds "FF01", so every answer from the new host yields
                    // BaseErrorInfo; the pause between sends shows this holds over time, not only
                    // for the first request.
                    dispatcher.SendMsg(new KickOutServerDef(), 9);
                    Assert.Equal(BaseErrorInfo.BASE_ERROR_INFO, Net.NextStatus(dispatcher).m_strMsgType);
                    Frames.For(1000);
                }
                UnityEngine.Object.Destroy(go);
            }
        }

        [Fact]
        public void DplusResolvesTheHostOrFallsBack()
        {
            // game always answers with cType 9; the other three serve as resolvers: a Dplus stub
            // started with a key, one that always answers 500, and one that answers only after
            // 5000 ms.
            using (HttpGameServer game = new HttpGameServer(path => Tuple.Create(200, Answer(new KickOutServerDef { cType = 9 }))))
            using (HttpGameServer dplus = DplusServer.Start("YOUR_KEY"))
            using (HttpGameServer broken = new HttpGameServer(path => Tuple.Create(500, "")))
            using (HttpGameServer silent = new HttpGameServer(path => { Thread.Sleep(5000); return Tuple.Create(200, ""); }))
            {
                string strUrl = "http://localhost:" + game.Port + "/game?";
                // the first request of a process is slow on Mono; the timings below are for the lookup
                WWW warm = new WWW(game.Url + "/warm");
                Frames.Until(() => warm.isDone);
                // The same connect and send run against each resolver, so a working lookup and
                // both kinds of failure must all end in a usable link.
                foreach (HttpGameServer resolver in new[] { dplus, broken, silent })
                {
                    GameObject go = new GameObject("http");
                    HttpDispatcher dispatcher = NewDispatcher(go, true);
                    dispatcher.m_strDPlusUrl = resolver.Url + "/d?dn=";
                    Stopwatch watch = Stopwatch.StartNew();
                    dispatcher.Connect(strUrl, "");
                    Assert.Equal(SocketStatusInfo.SOCKET_LINK_SUCCESS, Net.NextStatus(dispatcher).m_strMsgType);
                    // The silent resolver must hold up Connect for 1900 to 3500 ms, well before
                    // its 5000 ms reply arrives; the others must finish within 1500 ms.
                    Assert.InRange(watch.ElapsedMilliseconds, resolver == silent ? 1900 : 0, resolver == silent ? 3500 : 1500);
                    // The lookup appends "localhost", encrypted by DesEcbPKCS7Encrypt with the
                    // resolver's key, right after "dn=", followed by the id parameter.
                    Assert.StartsWith("GET /d?dn=" + HttpDispatcher.DesEcbPKCS7Encrypt("YOUR_KEY", "localhost") + "&id=YOUR_APP_ID ", resolver.Requests.Last());

                    dispatcher.SendMsg(new KickOutServerDef(), 3);
                    Assert.Equal(9, XConvert.ToObject<KickOutServerDef>(Net.NextMsg(dispatcher).pMsg).cType);
                    // Whatever the lookup returned, the game request still names the original host
                    // in its Host header.
                    Assert.Contains("\r\nHost: localhost\r\n", game.Requests.Last());
                    UnityEngine.Object.Destroy(go);
                }
            }
        }

        [Fact]
        public void SimpleHttpReadsEveryBodyFraming()
        {
            // Declared before the using so the handler can read server.Url for the redirect; it is
            // assigned before any request arrives.
            HttpGameServer server = null;
            // Created outside the using so it can visit again after the server is gone.
            CSimpleHttp moved = new CSimpleHttp();
            using (server = new HttpGameServer(path => path == "/moved" ? Tuple.Create(302, server.Url + "/here") :
                path == "/missing" ? Tuple.Create(404, "") : Tuple.Create(200, "body of\r\n" + path + " ü")))
            {
                // Every BodyMode must give the same text, status and no error, CRLF and the
                // non-ASCII character included.
                foreach (HttpGameServer.BodyMode mode in Enum.GetValues(typeof(HttpGameServer.BodyMode)))
                {
                    server.Mode = mode;
                    CSimpleHttp http = new CSimpleHttp();
                    http.SyncVisit(server.Url + "/here");
                    Assert.Equal((null, "body of\r\n/here ü", 200), (http.error, http.text, http.StatusCode));
                }
                server.Mode = HttpGameServer.BodyMode.ContentLength;
                // /moved answers 302 pointing at /here, so moved.text holds the /here body only if
                // the redirect is followed.
                moved.SyncVisit(server.Url + "/moved");
                Assert.Equal("body of\r\n/here ü", moved.text);
                CSimpleHttp missing = new CSimpleHttp();
                missing.SyncVisit(server.Url + "/missing");
                // A 404 sets error and still marks the visit done.
                Assert.Contains("404", missing.error);
                Assert.True(missing.isDone);
            }
            // a failed visit on the same object keeps nothing of the last answer
            moved.SyncVisit(server.Url + "/here");
            // The server is disposed, so this visit fails; text must be null rather than the /here
            // body from the previous visit on the same object.
            Assert.Equal((true, null), (moved.error != null, moved.text));
        }
    }
}
