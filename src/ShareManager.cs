/*
 * Wraps the ShareSDK component on the same GameObject as a singleton that survives scene loads.
 * Start binds the five SDK result callbacks; the public methods start authorization, user-info
 * requests and shares. Login results flow back to GameStartUI.Instance when it exists. On success,
 * GameManager.LuaEnterGame receives the mapped platform id, user id and token, and the start
 * screen's timeout is stopped; on failure or cancel, the start buttons are shown again. Share and
 * friend-list results are reduced to a ShareSdkResult for the stored delegate, and static helpers
 * convert between PlatformType and Third_Platform ids.
 */
using UnityEngine;
using System.Collections;
using cn.sharesdk.unity3d;
using SimpleFramework.Manager;
using System.Collections.Generic;

/// <summary>
/// Receives only the reduced outcome of a share, not the raw SDK data.
/// </summary>
public delegate void ShareResultDelegate(ShareSdkResult ret);
/// <summary>
/// Invoked by OnGetFriendsResultHandler, which always passes null for friendsInfo.
/// </summary>
public delegate void GetFriendResultDelegate(ShareSdkResult ret, Hashtable friendsInfo);

public class ShareManager : MonoBehaviour
{
    private ShareSDK ssdk;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; GameStartUI checks it for null before the WeChat and
    /// QQ calls.
    /// </summary>
    public static ShareManager Instance = null;

    /// <summary>
    /// Only one callback of each kind is held; a new DoShare replaces the previous share callback
    /// even if its result has not arrived.
    /// </summary>
    private ShareResultDelegate m_shareDelegate;
    private GetFriendResultDelegate m_getFriendDelegate;

    void Awake()
    {
        Instance = this;

        // Keeps the SDK and its callbacks alive across the scene reload done by GameStartUI's
        // restart.
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        Instance = null;
    }

    // Use this for initialization
    void Start()
    {
        // Requires a ShareSDK component on this GameObject; every method that uses ssdk depends on
        // Start having run.
        ssdk = gameObject.GetComponent<ShareSDK>();
        ssdk.authHandler = OnAuthResultHandler;
        ssdk.shareHandler = OnShareResultHandler;
        ssdk.showUserHandler = OnGetUserInfoResultHandler;
        ssdk.getFriendsHandler = OnGetFriendsResultHandler;
        ssdk.followFriendHandler = OnFollowFriendResultHandler;
    }

    /**
	 * 授权结果事件
	 */
    void OnAuthResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            print("authorize success !" + "Platform :" + type);
            // A successful authorization immediately requests user info, and that handler performs
            // the actual game login.
            this.GetUserInfo(type);
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.Wait3rdPlatformEnd();
            }
        }
        else if (state == ResponseState.Fail)
        {
            print("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
            if( GameStartUI.Instance != null )
            {
                // Failure and cancel both restore the start buttons, so the player can choose a
                // login method again.
                GameStartUI.Instance.GameStartButtons.SetActive(true);
                GameStartUI.Instance.SetInfo("操作出错");
            }
        }
        else if (state == ResponseState.Cancel)
        {
            print("cancel !");
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.GameStartButtons.SetActive(true);
                GameStartUI.Instance.SetInfo("操作取消");
            }
        }
    }

    /**
     * 获取用户资料结果事件
     */
    void OnGetUserInfoResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        print(MiniJSON.jsonEncode(result));
        print("State = " + (int)state);
        if (state == ResponseState.Success)
        {
            print("get user info result :");
            print("Get userInfo success !" + "Platform :" + type);

            // The login credentials come from the stored authorization, not from the user-info
            // result table.
            Hashtable authInfo = ssdk.GetAuthInfo(type);

            print("authInfo result :");
            // Logs a clone with token and tokenSecret removed; the original table still supplies
            // the token for the login call.
            Hashtable loggedAuthInfo = authInfo != null ? (Hashtable)authInfo.Clone() : null;
            if (loggedAuthInfo != null)
            {
                loggedAuthInfo.Remove("token");
                loggedAuthInfo.Remove("tokenSecret");
            }
            print(MiniJSON.jsonEncode(loggedAuthInfo));

            //登录操作 走LUA
            GameManager.Instance.LuaEnterGame(GetSelfDefineByPlatformType(type), authInfo["userID"].ToString(), authInfo["token"].ToString(), string.Empty) ;
            
            // Stops the start screen's timeout after the login has been handed to Lua.
            if( GameStartUI.Instance != null )
            {
                GameStartUI.Instance.Wait3rdPlatformEnd();
            }
        }
        else if (state == ResponseState.Fail)
        {
            print("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.GameStartButtons.SetActive(true);
                GameStartUI.Instance.SetInfo("操作出错");
            }
        }
        else if (state == ResponseState.Cancel)
        {
            print("cancel !");
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.GameStartButtons.SetActive(true);
                GameStartUI.Instance.SetInfo("操作取消");
            }
        }
    }

    /**
     * 分享结果事件
     */
    void OnShareResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        // Starts as Success, so a state matching none of the branches is also reported as Success.
        ShareSdkResult shareResult = ShareSdkResult.Success;
        if (state == ResponseState.Success)
        {
            Debug.Log("ShareSDK - share success: ");
            Debug.Log(MiniJSON.jsonEncode(result));
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
            shareResult = ShareSdkResult.Fail;
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("ShareSDK - share cancel !");
            shareResult = ShareSdkResult.Cancel;
        }
        // The delegate is kept after the call and reused until the next DoShare replaces it.
        if (m_shareDelegate != null)
            m_shareDelegate(shareResult);
    }

    /**
     * 获取好友列表结果事件
     */
    void OnGetFriendsResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        // Same reduction as for share results; the friend list itself is only logged, never
        // forwarded.
        ShareSdkResult shareResult = ShareSdkResult.Success;
        if (state == ResponseState.Success)
        {
            Debug.Log("ShareSDK - get friend list success: ");
            Debug.Log(MiniJSON.jsonEncode(result));
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("ShareSDK - get friend list fail! error code = " + result["error_code"] + "; error msg = " + result["error_msg"]);
            shareResult = ShareSdkResult.Fail;
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("ShareSDK - get friend list cancel !");
            shareResult = ShareSdkResult.Cancel;
        }
        if (m_getFriendDelegate != null)
            m_getFriendDelegate(shareResult, null);
    }

    /**
     * 加关注(或关注某人)结果事件
     */
    void OnFollowFriendResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        // Follow results are only logged; no delegate or UI is notified.
        if (state == ResponseState.Success)
        {
            print("Follow friend successfully !");
        }
        else if (state == ResponseState.Fail)
        {
            print("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            print("cancel !");
        }
    }

    public void CancelAuthorize(PlatformType platformType)
    {
        if( ssdk.IsClientValid(platformType) )
        {
        }
        
        // The client check only appears in the log; the authorization is cancelled either way.
        Debug.Log("Client Vaild = " + ssdk.IsClientValid(platformType) + "   platform = " + platformType.ToString());
        ssdk.CancelAuthorize(platformType);
    }

    public void Authorize(PlatformType platformType)
    {
        ssdk.Authorize(platformType);
    }

    public void GetUserInfo(PlatformType platformType)
    {
        ssdk.GetUserInfo(platformType);
    }

    //通过自定义ID获取平台类型
    public static PlatformType GetPlatformTypeFromSelfDefine(int type)
    {
        // Ids matching neither case fall through and return PlatformType value 0.
        PlatformType ret = 0;
        Third_Platform platformType = (Third_Platform)type;
        // Example: the id of Third_Platform.QQ maps to PlatformType.QQ, and
        // GetSelfDefineByPlatformType maps it back to the same id.
        switch (platformType)
        {
            case Third_Platform.QQ:
                ret = PlatformType.QQ;
                break;
            case Third_Platform.Wechart:
                ret = PlatformType.WeChat;
                break;
        }
        return ret;
    }


    //通过平台类型获取自定义ID
    public static int GetSelfDefineByPlatformType(PlatformType type)
    {
        Third_Platform platformType = Third_Platform.None;
        // Any platform other than QQ and WeChat maps to Third_Platform.None.
        switch (type)
        {
            case PlatformType.QQ:
                platformType = Third_Platform.QQ;
                break;
            case PlatformType.WeChat:
                platformType = Third_Platform.Wechart;
                break;
        }
        return (int)platformType;
    }

   
    //各平台头像URL
    private string GetAvatarUrl(PlatformType platform, Hashtable userInfo)
    {
        // Each platform stores the avatar under its own key; Facebook nests it as picture, then
        // data, then url.
        switch (platform)
        {
            case PlatformType.QQ:
                return userInfo["figureurl_qq_2"].ToString();
            case PlatformType.WeChat:
                return userInfo["headimgurl"].ToString();
            case PlatformType.SinaWeibo:
                return userInfo["avatar_hd"].ToString();
            case PlatformType.Facebook:
                var picture = userInfo["picture"] as Hashtable;
                var data = picture["data"] as Hashtable;
                return data["url"].ToString();
            case PlatformType.Twitter:
                return userInfo["profile_image_url_https"].ToString();
            default:
                return "";
        }
    }

   
    //各平台昵称字段名
    private string GetUserNameKey(PlatformType platform)
    {
        // Facebook and Twitter fall through to the default "name" key.
        switch (platform)
        {
            case PlatformType.QQ:
                return "nickname";
            case PlatformType.WeChat:
                return "nickname";
            case PlatformType.SinaWeibo:
                return "screen_name";
            case PlatformType.Facebook:
            case PlatformType.Twitter:
            default:
                return "name";
        }
    }

    
    //构造分享的content
    public ShareContent CreateShareContent(string title, string text, string imageUrl)
    {
        // The two image builders differ only in taking a remote URL or a local file path; both use
        // the Image content type.
        ShareContent content = new ShareContent();
        content.SetText(text);
        content.SetImageUrl(imageUrl);
        content.SetTitle(title);
        content.SetShareType(ContentType.Image);
        return content;
    }

    public ShareContent CreateShareContentWithLocalImage(string title, string text, string imageFilePath)
    {
        ShareContent content = new ShareContent();
        content.SetText(text);
        content.SetImagePath(imageFilePath);
        content.SetTitle(title);
        content.SetShareType(ContentType.Image);
        return content;
    }

    public ShareContent CreateShareGameContent(string title, string text, string imageUrl, string shareUrl)
    {
        // Webpage content uses shareUrl for both the title link and the page link.
        ShareContent content = new ShareContent();
        content.SetTitle(title);
        content.SetText(text);
        content.SetImageUrl(imageUrl);
        content.SetShareType(ContentType.Webpage);
        content.SetTitleUrl(shareUrl);
        content.SetUrl(shareUrl);
        return content;
    }

    public ShareContent CreateShareGameContentWithLocalImage(string title, string text, string imagePath, string shareUrl)
    {
        ShareContent content = new ShareContent();
        content.SetTitle(title);
        content.SetText(text);
        content.SetImagePath(imagePath);
        content.SetShareType(ContentType.Webpage);
        content.SetTitleUrl(shareUrl);
        content.SetUrl(shareUrl);
        return content;
    }

    public void DoShare(ShareResultDelegate resultDlg, ShareContent shareContent)
    {
        // The callback is stored before the platform list opens, so OnShareResultHandler can
        // report to it.
        m_shareDelegate = resultDlg;
        ssdk.ShowPlatformList (null, shareContent, 100, 100);
    }

    public void DoShare(PlatformType[] platforms, ShareResultDelegate resultDlg, ShareContent shareContent)
    {
        m_shareDelegate = resultDlg;
        ssdk.ShowPlatformList(platforms, shareContent, 100, 100);
    }

    public bool IsWeChatInstalled()
    {
        // GameStartUI uses this to decide whether the WeChat login button is enabled and
        // clickable.
        return ssdk.IsClientValid(PlatformType.WeChat);
    }

}
