using UnityEngine;
using LuaInterface;
using SimpleFramework.Manager;

namespace SimpleFramework
{
    /// <summary>
    /// A script whose Lua side is the Lua module named like its object; the managers come from the facade.
    /// </summary>
    public class LuaBehaviour : MonoBehaviour
    {
        protected bool initialize = false;

        protected Facade facade
        {
            get { return Facade.Instance; }
        }

        protected LuaScriptMgr LuaManager
        {
            get { return facade.GetManager<LuaScriptMgr>(ManagerName.Lua); }
        }

        protected ResourceManager ResManager
        {
            get { return facade.GetManager<ResourceManager>(ManagerName.Resource); }
        }

        protected NetworkManager NetManager
        {
            get { return facade.GetManager<NetworkManager>(ManagerName.Network); }
        }

        protected MusicManager MusicManager
        {
            get { return facade.GetManager<MusicManager>(ManagerName.Music); }
        }

        protected ThreadManager ThreadManager
        {
            get { return facade.GetManager<ThreadManager>(ManagerName.Thread); }
        }

        protected void Update()
        {
        }

        /// <summary>
        /// Null until initialize is set, then the Lua function's results.
        /// </summary>
        protected object[] CallMethod(string func, params object[] args)
        {
            if (!initialize) return null;
            return Util.CallMethod(name, func, args);
        }
    }
}
