/// <summary>
/// What a ShareSDK request ended in, as ShareManager hands it on.
/// </summary>
public enum ShareSdkResult
{
    None,
    Success,
    Fail,
    Cancel,
}

/// <summary>
/// The game's own numbers for the third-party platforms, as Lua and the save keep them.
/// </summary>
public enum Third_Platform
{
    None = 0,
    QQ,
    Wechart,
}
