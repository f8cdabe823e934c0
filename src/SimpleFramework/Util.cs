using UnityEngine;
using LuaInterface;

namespace SimpleFramework
{
    public class Util
    {
        /// <summary>
        /// Where the downloaded resources live, under persistentDataPath; ends with "/".
        /// </summary>
        public static string DataPath
        {
            get { return Application.persistentDataPath + "/res/"; }
        }

        /// <summary>
        /// The resources packed with the app.
        /// </summary>
        public static string AppContentPath()
        {
            return Application.dataPath + "/StreamingAssets/";
        }

        public static GameObject LoadPrefab(string name)
        {
            return Resources.Load("Prefab/" + name) as GameObject;
        }

        /// <summary>
        /// Calls module.func in Lua: its results, or null when Lua is not running or has no such function.
        /// </summary>
        public static object[] CallMethod(string module, string func, params object[] args)
        {
            LuaScriptMgr luaMgr = LuaScriptMgr.Instance;
            if (luaMgr == null) return null;
            return luaMgr.CallLuaFunction(module + "." + func, args);
        }
    }
}
