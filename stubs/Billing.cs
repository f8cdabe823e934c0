// Stand-in for the app stores and channel pay services behind AppStore: no payment service is here,
// so every purchase answers unpaid. Only a test's own call may set it paid.
using System;

public static class Billing
{
    internal static bool paid;

    /// <summary>Asks the channel to pay for the product: the receipt, or null when unpaid.</summary>
    public static string Pay(string channel, params string[] args)
    {
        return paid ? channel + "|" + string.Join("|", args) + "|" + Guid.NewGuid().ToString("N") : null;
    }
}
