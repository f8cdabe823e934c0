// Stand-in for uLua's LuaInterface, SimpleFramework's Lua bridge: the members the game calls, over
// NLua (Lua 5.4). Lua files load from Lua/ beside the program; Lua's print writes to standard output.
// When Lua starts, the project's LuaBinder.Bind registers its wraps, as uLua's generated binder does.
using System;
using System.Collections.Generic;
using System.IO;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class LuaMethod
    {
        public string name;
        public LuaCSFunction func;

        public LuaMethod(string name, LuaCSFunction func) { this.name = name; this.func = func; }
    }

    public class LuaField
    {
        public string name;
        public LuaCSFunction getter;
        public LuaCSFunction setter;

        public LuaField(string name, LuaCSFunction getter, LuaCSFunction setter) { this.name = name; this.getter = getter; this.setter = setter; }
    }

    public enum LuaTypes { LUA_TNONE = -1, LUA_TNIL, LUA_TBOOLEAN, LUA_TLIGHTUSERDATA, LUA_TNUMBER, LUA_TSTRING, LUA_TTABLE, LUA_TFUNCTION, LUA_TUSERDATA, LUA_TTHREAD }

    /// <summary>A Lua error raised from C#; it reaches Lua when the C# function returns.</summary>
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public static class LuaDLL
    {
        /// <summary>Raises a Lua error: does not return.</summary>
        public static int luaL_error(IntPtr L, string message) { throw new LuaException(message); }

        public static LuaTypes lua_type(IntPtr L, int index) { return (LuaTypes)KeraLua.Lua.FromIntPtr(L).Type(index); }
    }

    public class LuaFunction
    {
        readonly NLua.LuaFunction function;

        internal LuaFunction(NLua.LuaFunction function) { this.function = function; }

        public object[] Call(params object[] args) { return function.Call(args) ?? new object[0]; }
    }

    public class LuaScriptMgr
    {
        public static LuaScriptMgr Instance;
        // The C# functions handed to Lua must outlive every call from Lua.
        static readonly List<KeraLua.LuaFunction> functions = new List<KeraLua.LuaFunction>();
        NLua.Lua lua;

        public LuaScriptMgr() { Instance = this; }

        public void Start()
        {
            lua = new NLua.Lua();
            lua.State.Encoding = System.Text.Encoding.UTF8;
            lua.LoadString("local write = ... function print(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end write(table.concat(t, '\\t')) end", "print")
                .Call(new Action<string>(Console.WriteLine));
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                assembly.GetType("LuaBinder")?.GetMethod("Bind")?.Invoke(null, new object[] { lua.State.Handle });
            }
        }

        public object[] DoFile(string fileName)
        {
            return lua.DoFile(Path.Combine(AppContext.BaseDirectory, "Lua", fileName + ".lua"));
        }

        /// <summary>Calls the function at a dotted path: its results, or null when there is none.</summary>
        public object[] CallLuaFunction(string name, params object[] args)
        {
            object value = null;
            foreach (string part in name.Split('.')) value = value == null ? lua?[part] : (value as NLua.LuaTable)?[part];
            NLua.LuaFunction function = value as NLua.LuaFunction;
            return function == null ? null : function.Call(args) ?? new object[0];
        }

        public void Update() { CallLuaFunction("Update"); }
        public void LateUpate() { CallLuaFunction("LateUpdate"); }
        public void FixedUpdate() { CallLuaFunction("FixedUpdate"); }

        public void Destroy()
        {
            if (lua != null) lua.Dispose();
            lua = null;
            if (Instance == this) Instance = null;
        }

        /// <summary>Makes the global table libName (dotted names nest) holding the functions; the
        /// fields' getters answer when the table itself is indexed by their names.</summary>
        public static void RegisterLib(IntPtr L, string libName, Type t, LuaMethod[] regs, LuaField[] fields, Type baseType)
        {
            NLua.Lua lua = Instance.lua;
            NLua.LuaTable lib = (NLua.LuaTable)lua.LoadString("local t = _G for p in string.gmatch(..., '[^.]+') do t[p] = t[p] or {} t = t[p] end return t", "lib").Call(libName)[0];
            NLua.LuaTable getters = (NLua.LuaTable)lua.DoString("return {}")[0];
            foreach (LuaMethod method in regs) lib[method.name] = ToLua(method.func);
            foreach (LuaField field in fields) getters[field.name] = ToLua(field.getter);
            lua.LoadString("local t, g = ... setmetatable(t, { __index = function(s, k) local f = g[k] if f then return f(s) end end })", "fields").Call(lib, getters);
        }

        static NLua.LuaFunction ToLua(LuaCSFunction func)
        {
            // A Lua error must not jump across .NET frames: the C# side returns true and the results,
            // or false and the message, and Lua raises the error.
            KeraLua.LuaFunction wrapper = L =>
            {
                KeraLua.Lua state = KeraLua.Lua.FromIntPtr(L);
                try
                {
                    int count = func(L);
                    state.PushBoolean(true);
                    state.Insert(-count - 1);
                    return count + 1;
                }
                catch (Exception e) { state.PushBoolean(false); state.PushString(e is LuaException ? e.Message : e.GetBaseException().Message); return 2; }
            };
            functions.Add(wrapper);
            return (NLua.LuaFunction)Instance.lua.LoadString("local f = ... local function check(ok, ...) if not ok then error((...), 0) end return ... end return function(...) return check(f(...)) end", "wrap")
                .Call(new NLua.LuaFunction(wrapper, Instance.lua))[0];
        }

        public static void Push(IntPtr L, object o) { Instance.lua.Push(o); }

        public static void PushObject(IntPtr L, object o) { Instance.lua.Push(o); }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int given = KeraLua.Lua.FromIntPtr(L).GetTop();
            if (given != count) LuaDLL.luaL_error(L, "wrong number of arguments: " + given + " given, " + count + " expected");
        }

        /// <summary>The C# object at stackPos; null for anything that is not one, a table among them.</summary>
        public static object GetLuaObject(IntPtr L, int stackPos)
        {
            return LuaDLL.lua_type(L, stackPos) == LuaTypes.LUA_TUSERDATA ? ToObject(L, stackPos) : null;
        }

        static object ToObject(IntPtr L, int stackPos)
        {
            KeraLua.Lua.FromIntPtr(L).PushCopy(stackPos);
            return Instance.lua.Pop();
        }

        public static string GetLuaString(IntPtr L, int stackPos)
        {
            KeraLua.Lua state = KeraLua.Lua.FromIntPtr(L);
            if (state.IsNil(stackPos)) return null;
            if (!state.IsString(stackPos)) LuaDLL.luaL_error(L, "argument " + stackPos + ": string expected, got " + state.TypeName(stackPos));
            return state.ToString(stackPos, false);
        }

        public static LuaFunction GetLuaFunction(IntPtr L, int stackPos)
        {
            NLua.LuaFunction function = ToObject(L, stackPos) as NLua.LuaFunction;
            if (function == null) LuaDLL.luaL_error(L, "argument " + stackPos + ": function expected");
            return new LuaFunction(function);
        }

        public static object GetUnityObjectSelf(IntPtr L, int stackPos, string type)
        {
            UnityEngine.Object obj = GetLuaObject(L, stackPos) as UnityEngine.Object;
            if (obj == null || obj.GetType().FullName != type) LuaDLL.luaL_error(L, "argument " + stackPos + ": " + type + " expected as self");
            return obj;
        }
    }
}
