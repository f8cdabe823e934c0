using System.Collections.Generic;
using UnityEngine;
using SimpleFramework.Manager;

/// <summary>
/// Why the store cannot sell yet.
/// </summary>
public enum StoreError
{
    None,
    NotLoaded,
    NoProduct,
}

/// <summary>
/// The store as Lua sees it through AppStoreWrap. Purchases go to the pay channels (Billing); each
/// result reaches GameManager.IAPSuccess or IAPFailed, and so Lua. The static calls use the one instance.
/// </summary>
public class AppStore : MonoBehaviour
{
    private static AppStore instance;

    public bool IsPurchaseOver = true;

    private List<string> productIDs = new List<string>();
    private bool isLoaded = false;
    private string receipt = string.Empty;

    void Awake()
    {
        instance = this;
    }

    public static bool CanPurchase()
    {
        return instance.isStoreReady() == StoreError.None;
    }

    public static void Buy(string productID)
    {
        instance.BuyProduct(productID);
    }

    public static void CompleteBuy()
    {
        instance.PurchaseComplete();
    }

    public static void RestoreBuy()
    {
        instance.Pay("restore");
    }

    public static void LoadStore()
    {
        instance.isLoaded = true;
    }

    public static void addProductID(string productID)
    {
        instance.AddProductID(productID);
    }

    /// <summary>
    /// Tells Lua IAPFailed when the store cannot sell.
    /// </summary>
    public void CheckCanPurchase()
    {
        if (!CanPurchase()) GameManager.Instance.IAPFailed();
    }

    public string GetPurchaseReceipt()
    {
        return receipt;
    }

    public StoreError isStoreReady()
    {
        if (!isLoaded) return StoreError.NotLoaded;
        return productIDs.Count == 0 ? StoreError.NoProduct : StoreError.None;
    }

    public List<string> getPriceList()
    {
        return new List<string>(productIDs);
    }

    public void AddProductID(string productID)
    {
        if (!productIDs.Contains(productID)) productIDs.Add(productID);
    }

    public void BuyProduct(string productID)
    {
        Pay("appstore", productID);
    }

    public void BuyProduct_Alipay(string productID)
    {
        Pay("alipay", productID);
    }

    public void BuyProduct_4399pay(string productID, string productName, string price)
    {
        Pay("4399pay", productID, productName, price);
    }

    public void BuyProduct_YingYongBaopay(string productID, string price)
    {
        Pay("yingyongbao", productID, price);
    }

    public void BuyProduct_GlobalYijie(string productID, string productName, string price)
    {
        Pay("yijie", productID, productName, price);
    }

    /// <summary>
    /// The pay channel's answer: the receipt, or empty when nothing was paid.
    /// </summary>
    public void GlobalYijiePayResultListener(string result)
    {
        IsPurchaseOver = true;
        if (string.IsNullOrEmpty(result))
        {
            GameManager.Instance.IAPFailed();
            return;
        }
        receipt = result;
        GameManager.Instance.IAPSuccess(receipt);
    }

    /// <summary>
    /// The game has delivered the purchase: its receipt is done with.
    /// </summary>
    public void PurchaseComplete()
    {
        receipt = string.Empty;
        IsPurchaseOver = true;
    }

    private void Pay(string channel, params string[] args)
    {
        IsPurchaseOver = false;
        GlobalYijiePayResultListener(Billing.Pay(channel, args));
    }
}
