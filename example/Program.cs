// The example plays Unity's part and a game's calls: it builds what a scene would hold, steps
// frames, calls the project's public API and prints what came back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.UITool;
using New.PokerCommon.BaseBusiness;
using New.PokerCommon.Model.GlobalData;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.MsgIntercept;
using New.PokerCommon.Net;
using New.PokerCommon.Net.JJImpl;
using New.PokerCommon.Util;
using New.PokerUtil;
using Stubs.Servers;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Steps frames with a 10 ms sleep until the condition holds, giving up silently after 500
    /// tries (about 5 seconds plus frame time), so the caller carries on and prints whatever state
    /// exists.
    /// </summary>
    private static void StepUntil(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            UnityHost.StepFrame();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// The game server stand-in's reply: an authentication result made from the request.
    /// </summary>
    private static IList<byte[]> AnswerAuthen(byte[] frame)
    {
        // The first four bytes of the received frame are skipped; the structure read after them
        // begins with its own JJMsgHeadDef fields.
        JJAuthenReqDef req = XConvert.ToObject<JJAuthenReqDef>(frame.Skip(4).ToArray());
        JJAuthenResDef res = new JJAuthenResDef
        {
            iUserID = req.iUserID, iPlayServerID = req.iServerID, iCenterServerID = 1,
            iMinPoint = 100, iMaxPoint = 10000, iBasePoint = 50, iGameID = 3,
            cError = (byte)E_AUTHEN_ERROR_CODE.AUTHEN_SUCCESS,
        };
        byte[] data = XConvert.ToByte(res);
        new JJLogicDataPack().Pack(data, (int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_RE);
        return new List<byte[]> { new JJDataPack().Pack(data, true) };
    }

    private static void Login()
    {
        GDUtil.init(null, null, null, false, "Game");
        FactoryGlobalParams globalParams = GDUtil.globalParams;
        // "game" must match the KEY given to handler.Init, SocketDispatcher and
        // RegisterDefaultDispatcher, because the handler's Update fetches its dispatcher by that
        // KEY.
        globalParams.m_strKey = "game";
        globalParams.m_strBullKey = "bull";
        globalParams.m_iUserId = 1001;
        globalParams.m_iServerId = 7;
        globalParams.m_strUserToken = "token-1001";
        globalParams.m_strVersionNum = "1.0.0";

        using (GameServer server = new GameServer(AnswerAuthen))
        {
            GameObject logic = new GameObject("GameLogic");
            HandleMsgDispatcher handler = logic.AddComponent<HandleMsgDispatcher>();
            handler.Init("game", "New.PokerCommon.BaseBusiness");
            InsideMsgUtil.RegisterDefaultHandleMsgDispatcher(handler);
            SocketDispatcher dispatcher = new SocketDispatcher("game", new JJAesDec(), new JJDataPack(), new JJLogicDataPack(), null);
            DispatcherUtil.RegisterDefaultDispatcher("game", dispatcher);

            dispatcher.Connect("127.0.0.1", (uint)server.Port, null);
            // Authentication is sent only after IsConnect reports true, or after StepUntil gives
            // up.
            StepUntil(dispatcher.IsConnect);
            JJBaseSendMsg.SendAuthenReq("game");
            // Waits for the table's server id to leave 0; AnswerAuthen echoes the request's server
            // id, so m_iServerId 7 comes back as iPlayServerID 7.
            StepUntil(() => GDUtil.tableItem.m_iServerID != 0);

            Console.WriteLine("player: user id " + GDUtil.myPlay.m_iUserID);
            FactoryTableItem table = GDUtil.tableItem;
            Console.WriteLine("table: server " + table.m_iServerID + ", centre server " + table.m_iCenterServerID
                + ", points " + table.m_iMinPoint + "-" + table.m_iMaxPoint + ", base " + table.m_iBasePoint + ", game type " + table.m_iGameType);
            // The dispatcher and logic object are torn down while the server still runs; the using
            // block disposes the server after them.
            DispatcherUtil.DestorySocketDispatcher("game");
            UnityEngine.Object.Destroy(logic);
        }
    }

    private static void EffectInPanel()
    {
        GameObject panel = new GameObject("Panel");
        panel.AddComponent<UIPanel>().sortingOrder = 2;
        GameObject effect = new GameObject("Effect");
        effect.transform.parent = panel.transform;
        GameObject mesh = new GameObject("Glow");
        mesh.transform.parent = effect.transform;
        MeshRenderer render = mesh.AddComponent<MeshRenderer>();
        // The material starts at render queue 3000 and the panel at sorting order 2, so the
        // printed values show what UIEffectController changed.
        render.sharedMaterials = new[] { new Material(Shader.Find("Glow")) { name = "glow", renderQueue = 3000 } };

        UIEffectController controller = effect.AddComponent<UIEffectController>();
        controller.Depth = 5;
        // Three stepped frames let the controller run before the values are read.
        for (int i = 0; i < 3; i++) UnityHost.StepFrame();
        // The widget is read from the Glow object, not from the effect object the controller was
        // added to.
        UIWidget widget = mesh.GetComponent<UIWidget>();
        Console.WriteLine("effect: depth " + widget.depth + ", render queue " + render.sharedMaterials[0].renderQueue + ", sorting order " + render.sortingOrder);
        UnityEngine.Object.Destroy(panel);
    }

    public static void Main()
    {
        Login();
        EffectInPanel();
    }
}
