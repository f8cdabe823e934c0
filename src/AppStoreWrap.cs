/*
 * Exposes the AppStore component to Lua scripts. Register pairs Lua names with C# callbacks and
 * one read-only field, then registers them as the "AppStore" library with MonoBehaviour as the
 * base type. Each callback first checks the argument count on the Lua stack, then reads its
 * arguments. It calls the matching AppStore member, pushes any result, and returns how many values
 * it pushed. Static members take no self argument. Instance members expect the AppStore object in
 * stack slot 1, and their counts include that slot.
 */
using System;
using UnityEngine;
using LuaInterface;

public class AppStoreWrap
{
	public static void Register(IntPtr L)
	{
		// Lua names are case-sensitive, so "addProductID" (static, one string) and "AddProductID"
		// (instance, self plus one string) are separate entries that reach different AppStore
		// members.
		LuaMethod[] regs = new LuaMethod[]
		{
			new LuaMethod("CanPurchase", CanPurchase),
			new LuaMethod("Buy", Buy),
			new LuaMethod("CompleteBuy", CompleteBuy),
			new LuaMethod("RestoreBuy", RestoreBuy),
			new LuaMethod("LoadStore", LoadStore),
			new LuaMethod("addProductID", addProductID),
			new LuaMethod("CheckCanPurchase", CheckCanPurchase),
			new LuaMethod("GetPurchaseReceipt", GetPurchaseReceipt),
			new LuaMethod("isStoreReady", isStoreReady),
			new LuaMethod("getPriceList", getPriceList),
			new LuaMethod("AddProductID", AddProductID),
			new LuaMethod("BuyProduct", BuyProduct),
			new LuaMethod("BuyProduct_Alipay", BuyProduct_Alipay),
			new LuaMethod("BuyProduct_4399pay", BuyProduct_4399pay),
			new LuaMethod("BuyProduct_YingYongBaopay", BuyProduct_YingYongBaopay),
			new LuaMethod("BuyProduct_GlobalYijie", BuyProduct_GlobalYijie),
			new LuaMethod("GlobalYijiePayResultListener", GlobalYijiePayResultListener),
			new LuaMethod("PurchaseComplete", PurchaseComplete),
			new LuaMethod("New", _CreateAppStore),
			new LuaMethod("GetClassType", GetClassType),
			new LuaMethod("__eq", Lua_Eq),
		};

		// The setter slot is null, so Lua can read IsPurchaseOver but has no setter to assign it
		// through.
		LuaField[] fields = new LuaField[]
		{
			new LuaField("IsPurchaseOver", get_IsPurchaseOver, null),
		};

		LuaScriptMgr.RegisterLib(L, "AppStore", typeof(AppStore), regs, fields, typeof(MonoBehaviour));
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int _CreateAppStore(IntPtr L)
	{
		// luaL_error raises a Lua error and does not return to this callback, so Lua code calling
		// AppStore.New() gets an error instead of an instance.
		LuaDLL.luaL_error(L, "AppStore class does not have a constructor function");
		return 0;
	}

	/// <summary>
	/// Kept in a static field so GetClassType pushes the same Type object on every call.
	/// </summary>
	static Type classType = typeof(AppStore);

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int GetClassType(IntPtr L)
	{
		LuaScriptMgr.Push(L, classType);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_IsPurchaseOver(IntPtr L)
	{
		// For a field getter, slot 1 holds the value being indexed, such as store in
		// store.IsPurchaseOver.
		object o = LuaScriptMgr.GetLuaObject(L, 1);
		AppStore obj = (AppStore)o;

		if (obj == null)
		{
			// The message depends on what was indexed. A Lua table gets "unknown member"; anything
			// else, such as nil, gets the nil-index message. Because luaL_error does not return,
			// the push below runs only for a non-null obj.
			LuaTypes types = LuaDLL.lua_type(L, 1);

			if (types == LuaTypes.LUA_TTABLE)
			{
				LuaDLL.luaL_error(L, "unknown member name IsPurchaseOver");
			}
			else
			{
				LuaDLL.luaL_error(L, "attempt to index IsPurchaseOver on a nil value");
			}
		}

		LuaScriptMgr.Push(L, obj.IsPurchaseOver);
		return 1;
	}
	
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int CanPurchase(IntPtr L)
	{
		// Static bindings require exactly zero arguments. Calling AppStore:CanPurchase() with
		// colon syntax would pass one argument and fail this check.
		LuaScriptMgr.CheckArgsCount(L, 0);
		bool o = AppStore.CanPurchase();
		LuaScriptMgr.Push(L, o);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Buy(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		// Slot 1 is the product string here, since Buy is static and has no self argument.
		string arg0 = LuaScriptMgr.GetLuaString(L, 1);
		AppStore.Buy(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int CompleteBuy(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 0);
		AppStore.CompleteBuy();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int RestoreBuy(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 0);
		AppStore.RestoreBuy();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int LoadStore(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 0);
		AppStore.LoadStore();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int addProductID(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		string arg0 = LuaScriptMgr.GetLuaString(L, 1);
		AppStore.addProductID(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int CheckCanPurchase(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		// Fetches slot 1 as the AppStore instance. The "AppStore" name is passed along with it to
		// GetUnityObjectSelf.
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		obj.CheckCanPurchase();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int GetPurchaseReceipt(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string o = obj.GetPurchaseReceipt();
		LuaScriptMgr.Push(L, o);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int isStoreReady(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		// The StoreError value is pushed through the same Push call used for bools and strings.
		StoreError o = obj.isStoreReady();
		LuaScriptMgr.Push(L, o);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int getPriceList(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 1);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		// Returns a string list from the instance, which is pushed back to Lua as an object.
		System.Collections.Generic.List<string> o = obj.getPriceList();
		LuaScriptMgr.PushObject(L, o);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int AddProductID(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 2);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		obj.AddProductID(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int BuyProduct(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 2);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		obj.BuyProduct(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int BuyProduct_Alipay(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 2);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		obj.BuyProduct_Alipay(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int BuyProduct_4399pay(IntPtr L)
	{
		// Four slots are self plus three strings. For example, store:BuyProduct_4399pay(a, b, c)
		// puts store in slot 1 and a, b, c in slots 2–4, which map to arg0, arg1, arg2.
		LuaScriptMgr.CheckArgsCount(L, 4);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		string arg1 = LuaScriptMgr.GetLuaString(L, 3);
		string arg2 = LuaScriptMgr.GetLuaString(L, 4);
		obj.BuyProduct_4399pay(arg0, arg1, arg2);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int BuyProduct_YingYongBaopay(IntPtr L)
	{
		// Three slots are self plus two strings.
		LuaScriptMgr.CheckArgsCount(L, 3);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		string arg1 = LuaScriptMgr.GetLuaString(L, 3);
		obj.BuyProduct_YingYongBaopay(arg0, arg1);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int BuyProduct_GlobalYijie(IntPtr L)
	{
		// Same layout as BuyProduct_4399pay: self in slot 1, then three strings.
		LuaScriptMgr.CheckArgsCount(L, 4);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		string arg1 = LuaScriptMgr.GetLuaString(L, 3);
		string arg2 = LuaScriptMgr.GetLuaString(L, 4);
		obj.BuyProduct_GlobalYijie(arg0, arg1, arg2);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int GlobalYijiePayResultListener(IntPtr L)
	{
		// Self plus one string, which is forwarded to the instance's pay result listener.
		LuaScriptMgr.CheckArgsCount(L, 2);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		string arg0 = LuaScriptMgr.GetLuaString(L, 2);
		obj.GlobalYijiePayResultListener(arg0);
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int PurchaseComplete(IntPtr L)
	{
		// The count of 1 is only the self argument, so this is called as store:PurchaseComplete().
		LuaScriptMgr.CheckArgsCount(L, 1);
		AppStore obj = (AppStore)LuaScriptMgr.GetUnityObjectSelf(L, 1, "AppStore");
		obj.PurchaseComplete();
		return 0;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Lua_Eq(IntPtr L)
	{
		LuaScriptMgr.CheckArgsCount(L, 2);
		// Both operands are cast with "as", so a value that is not a UnityEngine.Object becomes
		// null. Two such values therefore compare equal.
		UnityEngine.Object obj1 = LuaScriptMgr.GetLuaObject(L, 1) as UnityEngine.Object;
		UnityEngine.Object obj2 = LuaScriptMgr.GetLuaObject(L, 2) as UnityEngine.Object;
		// Uses UnityEngine.Object's == operator, which Unity overloads: a destroyed object
		// compares equal to null.
		bool o = obj1 == obj2;
		LuaScriptMgr.Push(L, o);
		return 1;
	}
}
