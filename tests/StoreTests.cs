/*
 * Drives the AppStore component on the Game manager object from Lua through its wrap. Purchases
 * end in GameManager.IAPFailed unless Billing.paid is set, in which case a receipt reaches Lua
 * through IAPSuccess. The wrap's error messages are checked both as thrown exceptions and as pcall
 * results.
 */
using System;
using SimpleFramework;
using Xunit;

public class StoreTests
{
    static AppStore Store()
    {
        return World.Find(ManagerName.Game).GetComponent<AppStore>();
    }

    [Fact]
    public void LuaLoadsTheStoreAndEveryPurchaseEndsUnpaid()
    {
        using (World w = new World())
        {
            w.StartToLua();
            // isStoreReady is NotLoaded before LoadStore and None after. Adding gem6 twice keeps
            // one entry, so the price list is gem6 then gem30.
            object[] ready = w.Lua("local s = ... local before = AppStore.isStoreReady(s) AppStore.LoadStore() AppStore.addProductID('gem6') AppStore.AddProductID(s, 'gem30') AppStore.AddProductID(s, 'gem6') return before, AppStore.isStoreReady(s), AppStore.CanPurchase(), AppStore.getPriceList(s)", Store());
            Assert.Equal(new object[] { StoreError.NotLoaded, StoreError.None, true }, ready[..3]);
            Assert.Equal(new[] { "gem6", "gem30" }, ready[3]);
            object[] result = w.Lua("local s = ... AppStore.Buy('gem6') AppStore.BuyProduct(s, 'gem6') AppStore.BuyProduct_Alipay(s, 'gem6') AppStore.BuyProduct_4399pay(s, 'gem6', '宝石', '6')" +
                " AppStore.BuyProduct_YingYongBaopay(s, 'gem6', '6') AppStore.BuyProduct_GlobalYijie(s, 'gem6', '宝石', '6') AppStore.RestoreBuy() AppStore.CheckCanPurchase(s)" +
                " return s.IsPurchaseOver, AppStore.GetPurchaseReceipt(s)", Store());
            Assert.Equal(new object[] { true, "" }, result);
            // Of the eight buy, restore and check calls, seven log IAPFailed, and no purchase is
            // left open.
            Assert.Equal(7, w.Log.Split("GameManager.IAPFailed").Length - 1);
            Assert.Contains("AppStore class does not have a constructor function", Assert.ThrowsAny<Exception>(() => w.Lua("AppStore.New()")).Message);
            // IsPurchaseOver is an instance member, so reading it off the class table fails.
            Assert.Contains("unknown member name IsPurchaseOver", Assert.ThrowsAny<Exception>(() => w.Lua("return AppStore.IsPurchaseOver")).Message);
            Assert.Contains("wrong number of arguments: 1 given, 2 expected", Assert.ThrowsAny<Exception>(() => w.Lua("AppStore.BuyProduct(...)", Store())).Message);
            // Passing GameManager as self to an AppStore method fails the self check.
            Assert.Contains("AppStore expected as self", Assert.ThrowsAny<Exception>(() => w.Lua("AppStore.PurchaseComplete(...)", GameManagerObject())).Message);
        }
    }

    [Fact]
    public void WrapErrorsUnderPcallLeaveTheGameRunning()
    {
        using (World w = new World())
        {
            w.StartToLua();
            object[] result = w.Lua("local _, e1 = pcall(AppStore.New) local _, e2 = pcall(AppStore.BuyProduct, ...) AppStore.LoadStore() AppStore.addProductID('gem6') return e1, e2, AppStore.CanPurchase()", Store());
            // Under pcall the error messages come back as plain strings, and the store keeps
            // working and is still ready three frames later.
            Assert.Equal(new object[] { "AppStore class does not have a constructor function", "wrong number of arguments: 1 given, 2 expected", true }, result);
            World.Frames(3);
            Assert.Equal(new object[] { StoreError.None }, w.Lua("return AppStore.isStoreReady(...)", Store()));
        }
    }

    static object GameManagerObject()
    {
        return SimpleFramework.Manager.GameManager.Instance;
    }

    [Fact]
    public void APaidPurchaseReachesLuaWithItsReceipt()
    {
        using (World w = new World())
        {
            w.StartToLua();
            Billing.paid = true;
            // The receipt is read before CompleteBuy, which clears it to an empty string.
            object[] receipt = w.Lua("local s = ... AppStore.LoadStore() AppStore.BuyProduct(s, 'gem6') local r = AppStore.GetPurchaseReceipt(s) AppStore.CompleteBuy() return r, AppStore.GetPurchaseReceipt(s)", Store());
            // A paid receipt starts with appstore|gem6| and is passed whole to IAPSuccess.
            Assert.StartsWith("appstore|gem6|", (string)receipt[0]);
            Assert.Equal("", receipt[1]);
            Assert.Contains("GameManager.IAPSuccess\t" + receipt[0], w.Log);
        }
    }
}
