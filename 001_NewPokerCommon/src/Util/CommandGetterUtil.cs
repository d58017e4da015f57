/*
 * Finds implementations of IGameLogicCommand and IGameLogicMediator by reflection. It scans every
 * loaded assembly and keeps types whose namespace contains the given text, so "Poker.Room" also
 * matches "Game.Poker.Room.Cmd". One new instance is created for each match, and a fresh list is
 * returned on every call.
 */
using New.PokerCommon.MsgIntercept.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace New.PokerCommon.Util
{
    /// <summary>
    /// 取得生成的命令类工具
    /// </summary>
    public class CommandGetterUtil
    {
        /// <summary>
        /// 取得每个模块的命令类
        /// </summary>
        /// <param name="strClassNameSpace"></param>
        public static List<IGameLogicCommand> GetCommand(string strClassNameSpace)
        {
            // Scans every assembly loaded in the program, as Unity's one script assembly holds them all.
            List<IGameLogicCommand> lsCommands = new List<IGameLogicCommand>();
            foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
            {
                // Types in the global namespace are skipped.
                if (t.Namespace == null) continue;
                if (t.GetInterface(typeof(IGameLogicCommand).FullName) == null) continue;
                if (!t.Namespace.Contains(strClassNameSpace)) continue;   
                // Activator.CreateInstance needs a parameterless constructor and throws for types
                // without one.
                lsCommands.Add((IGameLogicCommand)Activator.CreateInstance(t));
            }
            return lsCommands;
        }

        /// <summary>
        /// 取得每个模块的中介类
        /// </summary>
        /// <param name="strClassNameSpace"></param>
        public static List<IGameLogicMediator> GetMediator(string strClassNameSpace)
        {
            List<IGameLogicMediator> lsMediators = new List<IGameLogicMediator>();
            foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
            {
                if (t.Namespace == null) continue;
                if (t.GetInterface(typeof(IGameLogicMediator).FullName) == null) continue;
                if (!t.Namespace.Contains(strClassNameSpace)) continue;             
                // Uses the same filters as GetCommand, with the mediator interface.
                lsMediators.Add((IGameLogicMediator)Activator.CreateInstance(t));

            }
            return lsMediators;
        }
    }
}
