using System;

/// <summary>
/// Registers the wraps with Lua; LuaScriptMgr.Start calls Bind when Lua starts.
/// </summary>
public static class LuaBinder
{
    public static void Bind(IntPtr L)
    {
        AppStoreWrap.Register(L);
        SimpleFramework_Manager_ObjectManagerWrap.Register(L);
    }
}
