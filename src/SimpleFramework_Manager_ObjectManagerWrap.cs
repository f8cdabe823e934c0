/*
 * Exposes SimpleFramework.Manager.ObjectManager to Lua. Register builds a table of callbacks and
 * registers it under the type's full name. Each callback reads its arguments from the Lua stack at
 * L, calls into C#, and returns the number of values it pushed back.
 */
using System;
using LuaInterface;

public class SimpleFramework_Manager_ObjectManagerWrap
{
	public static void Register(System.IntPtr L)
	{
		LuaMethod[] functions = new LuaMethod[]
		{
			new LuaMethod("CreateObject", CreateObject),
			new LuaMethod("New", _CreateSimpleFramework_Manager_ObjectManager),
			new LuaMethod("GetClassType", GetClassType),
			new LuaMethod("__eq", Lua_Eq),
		};

		LuaField[] fields = new LuaField[]
		{
		};

		// LuaBehaviour is passed as the parent type for this library.
		LuaScriptMgr.RegisterLib(L, "SimpleFramework.Manager.ObjectManager", typeof(SimpleFramework.Manager.ObjectManager), functions, fields, typeof(SimpleFramework.LuaBehaviour));
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateSimpleFramework_Manager_ObjectManager(System.IntPtr L)
    {
        // Calling New from Lua raises a Lua error instead of creating an instance.
        LuaDLL.luaL_error(L, "SimpleFramework.Manager.ObjectManager class does not have a constructor function");
        return 0;
    }

	static Type classType = typeof(SimpleFramework.Manager.ObjectManager);

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int GetClassType(System.IntPtr L)
    {
        LuaScriptMgr.Push(L, classType);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int CreateObject(System.IntPtr L)
	{
        // The expected stack is self, then a name string, then a Lua function.
        LuaScriptMgr.CheckArgsCount(L, 3);
		SimpleFramework.Manager.ObjectManager obj = (SimpleFramework.Manager.ObjectManager)LuaScriptMgr.GetUnityObjectSelf(L, 1, "SimpleFramework.Manager.ObjectManager");
		System.String arg0 = LuaScriptMgr.GetLuaString(L, 2);
		LuaInterface.LuaFunction arg1 = LuaScriptMgr.GetLuaFunction(L, 3);
		obj.CreateObject(arg0,arg1);
        // Pushes nothing, so Lua receives no return value.
        return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Lua_Eq(System.IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 2);
		UnityEngine.Object obj1 = LuaScriptMgr.GetLuaObject(L, 1) as UnityEngine.Object;
		UnityEngine.Object obj2 = LuaScriptMgr.GetLuaObject(L, 2) as UnityEngine.Object;
		// Unity's overloaded == treats a destroyed object as equal to null. Arguments that are not
		// UnityEngine.Object become null through the as cast, so two such values compare true.
		bool o = obj1 == obj2;
		LuaScriptMgr.Push(L, o);
		return 1;
	}
}
