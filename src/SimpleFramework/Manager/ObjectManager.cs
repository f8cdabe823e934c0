using UnityEngine;
using LuaInterface;

namespace SimpleFramework.Manager
{
    public class ObjectManager : LuaBehaviour
    {
        /// <summary>
        /// Makes a copy of prefab name, named name, and hands it to func.
        /// </summary>
        public void CreateObject(string name, LuaFunction func)
        {
            GameObject prefab = Util.LoadPrefab(name);
            GameObject go = Instantiate(prefab) as GameObject;
            go.name = name;
            if (func != null) func.Call(go);
        }
    }
}
