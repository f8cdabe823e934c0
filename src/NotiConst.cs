using UnityEngine;

/// <summary>
/// Values serve as message names; two keys with the same string would reach the same handlers
/// registered in Controller. Being const, they are compiled into callers.
/// </summary>
public class NotiConst
{
    /// <summary>
    /// start up message
    /// </summary>
    public const string START_UP = "StartUp";
    /// <summary>
    /// message distribution
    /// </summary>
    public const string DISPATCH_MESSAGE = "DispatchMessage";
    /// <summary>
    /// update download file
    /// </summary>
    public const string UPDATE_MESSAGE = "UpdateMessage";
    /// <summary>
    /// extract file to loacalPath
    /// </summary>
    public const string UPDATE_EXTRACT = "UpdateExtract";
    /// <summary>
    /// download file
    /// </summary>
    public const string UPDATE_DOWNLOAD = "UpdateDownload";
    /// <summary>
    /// download file failed
    /// </summary>
    public const string UPDATE_FAILED = "UpdateFailed";
    /// <summary>
    /// update download progress
    /// </summary>
    public const string UPDATE_PROGRESS = "UpdateProgress";
    /// <summary>
    /// check md5 value of files
    /// </summary>
    public const string CHECK_MD5 = "CheckMD5";
    /// <summary>
    /// md5 value not match
    /// </summary>
    public const string MD5_NOT_MATCH = "MD5NotMatch";
    /// <summary>
    /// md5 value matched
    /// </summary>
    public const string MD5_MATCH = "MD5Match";
    /// <summary>
    /// md5 value is empty
    /// </summary>
    public const string MD5_EMPTY = "MD5Empty";
}
