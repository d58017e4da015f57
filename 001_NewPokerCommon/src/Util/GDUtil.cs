/*
 * Keeps three global data objects for each scene name: a table item, global parameters and a
 * player node. init records the current scene and creates or reuses instances of the given types.
 * tableItem, globalParams and myPlay read or write the entries of whichever scene init last named.
 * The Reset methods rebuild the current scene's entries from the types the last init recorded.
 * When the player type has an interface named ISyncData, init hands the new player node the
 * previous scene's name so it can copy data across.
 */
using New.PokerCommon.Model.GlobalData;
using System;
using System.Collections.Generic;

namespace New.PokerCommon.Util
{
    /// <summary>
    /// 全局数据的访问工具类
    /// </summary>
    public class GDUtil
    {
        /// <summary>
        /// 其他桌型的数据
        /// </summary>
        private static Dictionary<string, FactoryTableItem> _dicTableItem = new Dictionary<string, FactoryTableItem>();

        /// <summary>
        /// 全局参数数据
        /// </summary>
        private static Dictionary<string, FactoryGlobalParams> _dicGlobalParams = new Dictionary<string, FactoryGlobalParams>();

        /// <summary>
        /// 自己的数据
        /// </summary>
        private static Dictionary<string, FactoryPlayerNode> _dicPlayerNode = new Dictionary<string, FactoryPlayerNode>();
        /// <summary>
        /// These are recorded by init. Before the first init they are null, and ResetMyPlay or
        /// ResetTableItem would then pass null to Activator.CreateInstance, which throws.
        /// </summary>
        private static Type playerClass = null;
        private static Type tableItemClass = null;
        private static Type globalParamsClass = null;

        /// <summary>
        /// This is updated only at the end of init, so during SyncData it still names the previous
        /// scene. Before the first init it is empty.
        /// </summary>
        private static string _strLastSceneName = "";
        private static string _strCurSceneName = "";

        #region 按当前场景访问的数据

        private static string GetCurSceneName()
        {
            return _strCurSceneName;
        }

        public static FactoryTableItem tableItem
        {
            get
            {
                string strCurScene = GetCurSceneName();
                // Throws KeyNotFoundException if init has not been called for the current scene.
                return _dicTableItem[strCurScene];
            }
        }

        /// <summary>
        /// 获得所有桌子对象
        /// </summary>
        public static Dictionary<string, FactoryTableItem> tableItemAll
        {
            // Returns the live dictionary, so changes made by callers affect every scene lookup.
            get { return _dicTableItem; }
        }

        public static FactoryGlobalParams globalParams
        {
            get
            {
                string strCurScene = GetCurSceneName();
                return _dicGlobalParams[strCurScene];
            }
        }

        /// <summary>
        /// 获得所有全局参数
        /// </summary>
        public static Dictionary<string, FactoryGlobalParams> globalParamsAll
        {
            get { return _dicGlobalParams; }
        }

        public static FactoryPlayerNode myPlay
        {
            set
            {
                string strCurScene = GetCurSceneName();
                // The setter stores the value under the current scene's name, replacing any
                // earlier entry.
                _dicPlayerNode[strCurScene] = value;
            }
            get
            {
                string strCurScene = GetCurSceneName();
                return _dicPlayerNode[strCurScene];
            }
        }

        /// <summary>
        /// 获得所有自己
        /// </summary>
        public static Dictionary<string, FactoryPlayerNode> myPlayAll
        {
            get { return _dicPlayerNode; }
        }

        #endregion

        public static Type getPlayerType()
        {
            return playerClass;
        }
        
        public static void ResetTableItem()
        {
            string strCurScene = GetCurSceneName();
            // Only the current scene's entry is replaced; the entries of other scenes stay as they
            // are.
            _dicTableItem[strCurScene] = (FactoryTableItem)Activator.CreateInstance(tableItemClass);
        }

        public static void ResetMyPlay()
        {
            string strCurScene = GetCurSceneName();
            _dicPlayerNode[strCurScene] = (FactoryPlayerNode)Activator.CreateInstance(playerClass);
        }
         
        /// <summary>
        /// 如果你在游戏逻辑中使用到本模块的方法，那么请调用本方法来初始化数据类
        /// </summary>
        /// <param name="playerClass">域类，如果是null，默认使用基类FactoryPlayerNode</param>
        /// <param name="tableItemClass">桌面类，如果是null，默认使用基类FactoryTableItem</param>
        /// <param name="globalParamsClass">全局参数类，如果是null，默认使用基类FactoryGlobalParams</param>
        /// <param name="bSaveOtherScreen">保存其他场景数据，true（切换场景不初始化）；false(切换场景重新初始化)</param>
        /// <param name="name">场景名称</param>
        public static void init(Type playerClass, Type tableItemClass, Type globalParamsClass, bool bSaveOtherScreen, string name)
        {
            // The dictionaries below are indexed by name directly. The properties and Reset
            // methods use this stored name afterwards.
            _strCurSceneName = name;
            //初始化tableItem
            Type tableType = null;
            //如果前面没有引用，那么使用缺省的FactoryTableItem; 其他情况，那么根据引用的类创建相应的桌面类
            if (tableItemClass == null)
            {
                tableType = typeof(FactoryTableItem);
            }
            else
            {
                tableType = tableItemClass;
            }
            if (bSaveOtherScreen )
            {
             
                // An entry is kept only when its exact runtime type matches, so a subclass counts
                // as different. For example, returning to a scene with the same type keeps its
                // data, while a different type replaces it.
                if (!_dicTableItem.ContainsKey(name) ||
                       (tableType != _dicTableItem[name].GetType()))
                {
                    _dicTableItem[name] = (FactoryTableItem)Activator.CreateInstance(tableType);
                }
            }
            else
            {
                // Without bSaveOtherScreen, every init starts the scene with a fresh object.
                _dicTableItem[name] = (FactoryTableItem)Activator.CreateInstance(tableType);
            }
            // Recorded for a reused entry too, so the Reset methods build this scene's type.
            GDUtil.tableItemClass = tableType;

            //初始化globalParams
            Type globalParamsType = null;
            //如果前面没有引用，那么使用缺省的FactoryGlobalParams; 其他情况，那么根据引用的类创建相应的全局参数类
            if (globalParamsClass == null)
            {
                globalParamsType = typeof(FactoryGlobalParams);
            }
            else
            {
                globalParamsType = globalParamsClass;
            }
            if (bSaveOtherScreen )
            {

                if (!_dicGlobalParams.ContainsKey(name) ||
                       (globalParamsType != _dicGlobalParams[name].GetType()))
                {
                    _dicGlobalParams[name] = (FactoryGlobalParams)Activator.CreateInstance(globalParamsType);
                }
            }
            else
            {
                _dicGlobalParams[name] = (FactoryGlobalParams)Activator.CreateInstance(globalParamsType);
            }
            // This is recorded, but no Reset method rebuilds global parameters.
            GDUtil.globalParamsClass = globalParamsType;
            

            //初始化FactoryPlayerNode
            Type playType = null;
            //如果前面没有引用，那么使用缺省的FactoryPlayerNode; 其他情况，那么根据引用的类创建相应的域类
            if (playerClass == null)
            {
                playType = typeof(FactoryPlayerNode);
            }
            else
            {
                playType = playerClass;
            }
            if (bSaveOtherScreen)
            {

                if (!_dicPlayerNode.ContainsKey(name) ||
                       (playType != _dicPlayerNode[name].GetType()))
                {
                    _dicPlayerNode[name] = (FactoryPlayerNode)Activator.CreateInstance(playType);
                }
            }
            else
            {
                _dicPlayerNode[name] = (FactoryPlayerNode)Activator.CreateInstance(playType);
            }
            GDUtil.playerClass = playType;
            

            //判断域类有没有实现ISyncData接口，如果实现了，则同步上一个场景的数据
            if (playType.GetInterface("ISyncData") != null)
            {                
                (_dicPlayerNode[name] as ISyncData).SyncData(_strLastSceneName);
            }

            // This becomes the "previous scene" that the next init passes to SyncData.
            _strLastSceneName = GetCurSceneName();
        }
    }
}
