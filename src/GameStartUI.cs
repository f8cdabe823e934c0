/*
 * Runs the start screen. It downloads an XML server list, checks the client version and each
 * server's status, and then either shows a blocking message box or hands off to GameManager.Init.
 * RequireUpdateResource, StartUpdateResource, OnProgressUpdateResource and GameStartReady drive
 * the resource-update prompt and progress bar through the shared count and size fields.
 * OnLuaDataCheck and the buttons lead to one of three paths: guest entry, WeChat/QQ login through
 * ShareManager, or GameManager's login entry. A WeChat or QQ login is guarded by a seven-second
 * timeout in Update, which ShareManager ends through Wait3rdPlatformEnd. The message box button
 * either restarts the scene or opens an upgrade URL, depending on mUpgradeAppUrl.
 */
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;
using cn.sharesdk.unity3d;
using SimpleFramework.Manager;
using System.Collections.Generic;

public class GameStartUI : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no start screen exists;
    /// ShareManager checks it before each call.
    /// </summary>
    public static GameStartUI Instance;

    public GameObject GameStartButtons;
    public GameObject Button3rdPlatformStart;
    public GameObject ButtonGuestStart;

    public GameObject Select3rdPlatformPanel;
    public GameObject ButtonClose3rdPlatformPanel;
    public GameObject ButtonWechart;
    public GameObject ButtonQQ;

    public UILabel Info;
    public UILabel FileNameInfo;
    public GameObject BarObj;
    public UISprite UpdateBar;

    public GameObject MessageBox;
    public UILabel MessageTitle;
    public UILabel MessageContent;
    public UILabel MessageButtonLabel;
    public GameObject MessageButton;

    public GameObject QueryBox;
    public UILabel QueryContent;
    public GameObject QueryConfirmButton;
    public GameObject QueryCancelButton;

    public SkeletonAnimation NPC;

    /// <summary>
    /// Totals come from RequireUpdateResource; the current values are reset by StartUpdateResource,
    /// and mCurrentSize grows in OnProgressUpdateResource.
    /// </summary>
    int mTotalCount = 0;
    int mCurrentCount = 0;
    double mTotalSize = 0;
    double mCurrentSize = 0;
    /// <summary>
    /// Read through IsUpdatePermitted; it becomes true only when the player confirms the update
    /// query or when no files need updating.
    /// </summary>
    bool mUpdatePermitted = false;

    string mInfoString = string.Empty;
    string mFileInfoString = string.Empty;

    /// <summary>
    /// Grows by one dot every mDotInterval seconds, up to three, then wraps to one; it is appended
    /// to the info label.
    /// </summary>
    string mDotString = string.Empty;
    float mDotInterval = 0.7f;
    float mLastDotTime = 0.0f;

    /// <summary>
    /// Null means the message box button restarts the game; any non-null value, including an empty
    /// string, is opened as a URL instead.
    /// </summary>
    string mUpgradeAppUrl;

    /// <summary>
    /// Seconds accumulated in Update while mIsWaiting3rdPlatform is set; reaching
    /// mWait3rdPlatformTimeOut (7 s) falls back to ShowLoginEntry.
    /// </summary>
    float mWait3rdPlatformTime = 0.0f;
    float mWait3rdPlatformTimeOut = 7.0f;
    bool mIsWaiting3rdPlatform;

    //服务器列表状态：
    //1 - 火爆
    //2 - 新服
    //3 - 流畅
    //4 - 维护
    //5 - 暂不可选

    static string serverHiddenKey = "20151217";

    // Use this for initialization
    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        //显示升级界面
        BarObj.SetActive(true);

        //隐藏消息界面
        MessageBox.SetActive(false);

        // The bar is shown first so the status label is visible while the server list downloads.
        SetInfo("正在获取服务器信息");

        mTotalCount = 0;
        mCurrentCount = 0;
        mTotalSize = 0;
        mCurrentSize = 0;
        mUpdatePermitted = false;
        mLastDotTime = Time.time;

        // Every button routes to the single OnButtonClick, which tells them apart by reference
        // comparison.
        UIEventListener.Get(Button3rdPlatformStart).onClick += OnButtonClick;
        UIEventListener.Get(ButtonGuestStart).onClick += OnButtonClick;
        UIEventListener.Get(ButtonClose3rdPlatformPanel).onClick += OnButtonClick;
        UIEventListener.Get(MessageButton).onClick += OnButtonClick;
        UIEventListener.Get(QueryConfirmButton).onClick += OnButtonClick;
        UIEventListener.Get(QueryCancelButton).onClick += OnButtonClick;
        UIEventListener.Get(ButtonQQ).onClick += OnButtonClick;


        // The server list request runs as a coroutine, so the rest of Start finishes before any
        // network result arrives.
        StartCoroutine(GetServerList());

        mIsWaiting3rdPlatform = false;
        bool isCanSelectWeChatLogin = ShareManager.Instance.IsWeChatInstalled();
        // When the WeChat check fails, the button is darkened and its collider disabled, and its
        // click handler is never registered.
        setButtonColor(ButtonWechart, isCanSelectWeChatLogin);

        if (isCanSelectWeChatLogin)
        {
            UIEventListener.Get(ButtonWechart).onClick += OnButtonClick;
        }
    }

    // Update is called once per frame
    void Update() 
    {
        // The dots animate only while the start buttons are hidden, that is, while loading or
        // while a login is pending.
        if( GameStartButtons.activeSelf == false )
        {
            if( Time.time - mLastDotTime >= mDotInterval )
            {
                mLastDotTime = Time.time;
                // Example: starting from an empty string, the label ends with ".", then "..", then
                // "...", then "." again, one step per 0.7 s.
                if( mDotString == "..." )
                {
                    mDotString = ".";
                }
                else
                {
                    mDotString += ".";
                }

                RefreshInfo();
            }
        }

        // Set by the WeChat and QQ buttons and cleared by Wait3rdPlatformEnd; if no result clears
        // it within the timeout, the screen returns to the login entry with a timeout message.
        if( mIsWaiting3rdPlatform == true )
        {
            mWait3rdPlatformTime += Time.deltaTime;
            if( mWait3rdPlatformTime >= mWait3rdPlatformTimeOut )
            {
                mWait3rdPlatformTime = 0.0f;
                mIsWaiting3rdPlatform = false;

                ShowLoginEntry();
                SetInfo("操作超时");
            }
        }
    }

    public void SetInfo( string info )
    {
        SetInfo( info, string.Empty );
    }

    public void SetInfo(string info, string fileName)
    {
        mInfoString = info;
        mFileInfoString = fileName;

        // Both labels are rewritten together, so the one-argument overload always clears any file
        // name shown earlier.
        RefreshInfo();
    }

    void RefreshInfo()
    {
        Info.text = mInfoString + mDotString;
        FileNameInfo.text = mFileInfoString;
    }

    //! 流程 第一步 显示确认框对话(只是为了在不更新的情况下显示信息)
    public void RequireUpdateResource( int totalCount, double totalSize )
    {
        mUpdatePermitted = false;

        mTotalCount = totalCount;
        mCurrentCount = 0;
        mTotalSize = totalSize;
        mCurrentSize = 0;

        // With zero files the query is skipped, and the update is permitted and started at once;
        // otherwise the player must confirm.
        if(mTotalCount > 0)
        {
            QueryBox.SetActive(true);
            // The size is shown with two decimals; for example, a total of 12.345 appears as
            // 12.35.
            QueryContent.text = "检测到【" + mTotalSize.ToString("0.00") + "MB】文件需要更新，是否继续？";
        }
        else
        {
            mUpdatePermitted = true;
            QueryBox.SetActive(false);
            StartUpdateResource();
        }
    }

    //! 流程 第二步 开始更新资源
    public void StartUpdateResource()
    {
        // Only the current counters and the bar are reset; the totals from RequireUpdateResource
        // are kept for the progress ratio.
        BarObj.SetActive(true);
        UpdateBar.fillAmount = 0.0f;

        mCurrentSize = 0.0f;
        mCurrentCount = 0;
    }

    //! 暂时无用
    public void OnUpdateResource( int currentCount, double currentSize )
    {
        
    }

    //! 已经下载完成的进度
    public void OnProgressUpdateResource(double progressSize)
    {
        // progressSize is a delta added to a running sum, not an absolute value; with mTotalSize
        // 10, two calls of 2.5 give a fill of 0.5. A zero total leaves the bar empty and avoids
        // dividing by zero.
        if (mTotalSize > 0)
        {
            mCurrentSize = mCurrentSize + progressSize;
            UpdateBar.fillAmount = (float)(mCurrentSize / mTotalSize);
        }
        else
        {
            UpdateBar.fillAmount = 0.0f;
        }
    }

    //! 资源下载流程结束
    public void GameStartReady()
    {
        SetInfo("加载游戏资源");
        // Forces the bar to full even if the progress deltas did not add up to the total.
        UpdateBar.fillAmount = 1.0f;

        GameManager.Instance.LuaGameStart();
    }

    public void OnLuaDataCheck(bool hasAccount, int platformType)
    {
        // Without an account, the third-party login entry is shown. A positive platformType
        // re-requests user info from the mapped ShareSDK platform; any other value enters as a
        // guest with empty credentials.
        if( hasAccount )
        {
            //有帐号信息
            if (platformType > 0)
            {
                SetInfo("第三方平台登录");
                // Unlike the button path, this does not arm the third-party timeout, so Update
                // applies no fallback here.
                ShareManager.Instance.GetUserInfo(ShareManager.GetPlatformTypeFromSelfDefine(platformType));
            }
            else
            {
                
                SetInfo("游客登录");
                GameManager.Instance.LuaEnterGame(0, string.Empty, string.Empty, string.Empty);
            }
        }
        else
        {
            //没有帐号信息
            ShowLoginEntry();
        }
    }

    void OnButtonClick( GameObject go )
    {
        if( go == Button3rdPlatformStart  )
        {
            Select3rdPlatformPanel.SetActive( true );
        }
        else if( go == ButtonGuestStart )
        {
            // Hiding the buttons starts the dot animation in Update while Lua handles the guest
            // entry.
            GameStartButtons.SetActive( false );
            SetInfo( "游客账号注册" );
            GameManager.Instance.LuaEnterGame(0, string.Empty, string.Empty, string.Empty);
        }
        else if( go == MessageButton )
        {
            // ShowNetErrorDialog clears mUpgradeAppUrl and ShowAppUpgradeDialog sets it, so the
            // same button means either retry or upgrade.
            if( mUpgradeAppUrl == null )
            {
                //重新登录，检查更新
                ReStartGame();
            }
            else
            {
                Application.OpenURL( mUpgradeAppUrl );
            }
        }
        else if( go == QueryConfirmButton )
        {
            // Same effect as the zero-file branch of RequireUpdateResource, but only after the
            // player agrees.
            mUpdatePermitted = true;
            QueryBox.SetActive( false );
            StartUpdateResource();
        }
        else if( go == QueryCancelButton )
        {
            // Declining the update restarts the whole scene instead of continuing.
            ReStartGame();
        }
        else if( go == ButtonClose3rdPlatformPanel )
        {
            Select3rdPlatformPanel.SetActive(false);
        }
        else if( go == ButtonWechart )
        {
            if (ShareManager.Instance != null)
            {
                // The timeout is armed before the SDK calls, so a result that never arrives still
                // returns the player to the login entry.
                mIsWaiting3rdPlatform = true;
                mWait3rdPlatformTime = 0.0f;
                // Clears any earlier WeChat authorization before requesting user info; the outcome
                // arrives later through ShareManager's handlers.
                ShareManager.Instance.CancelAuthorize(PlatformType.WeChat);
                ShareManager.Instance.GetUserInfo(PlatformType.WeChat);
                Select3rdPlatformPanel.SetActive(false);
                GameStartButtons.SetActive(false);
                SetInfo("微信账号登入");
            }
        }
        else if( go == ButtonQQ )
        {
            if (ShareManager.Instance != null)
            {
                mIsWaiting3rdPlatform = true;
                mWait3rdPlatformTime = 0.0f;
                ShareManager.Instance.CancelAuthorize(PlatformType.QQ);
                ShareManager.Instance.GetUserInfo(PlatformType.QQ);
                Select3rdPlatformPanel.SetActive( false );
                GameStartButtons.SetActive(false);
                SetInfo("进入游戏");
            }
        }
    }

    public void DestroySelf()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    IEnumerator GetServerList()
    {
        mUpgradeAppUrl = null;

        // Appends the current local time formatted as yyyyMMddHHmmss, so each request URL differs.
        string listUrl = SimpleFramework.AppConst.ServerListUrl ?? "http://203.0.113.10/MonsterBook/Version/monster_serverlist.xml?v=";
        System.DateTime dt = System.DateTime.Now;
        listUrl += dt.ToString("yyyyMMddHHmmss");

        WWW srv_www = new WWW(listUrl);
        // Polls once per frame until the download finishes; no timeout applies here.
        while (srv_www == null || !srv_www.isDone)
        {
            yield return null;
        }

        //利用 XML文本初始化XmlDocument对象
        XmlDocument XmlDoc = new XmlDocument();
        // With no resolver, external DTDs or entities referenced by the downloaded XML are not
        // fetched.
        XmlDoc.XmlResolver = null;
        //XML文本
        string xmlStr = srv_www.text;

        try
        {
            // Text that is not valid XML lands in the catch, which shows a retry dialog, disposes
            // the request and ends the coroutine.
            XmlDoc.LoadXml(xmlStr);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
            ShowNetErrorDialog("获取服务器信息失败");
            srv_www.Dispose();
            yield break;
        }

        XmlElement XmlRoot = XmlDoc.DocumentElement;
        string serverListStr = string.Empty;

        XmlElement versionNode = (XmlElement)XmlRoot.SelectSingleNode("version");

        string iosCheckVersion = versionNode.GetAttribute("ios_check_ver");
        string iosOnlineVersion = versionNode.GetAttribute("ios_online_ver");
        string androidCheckVersion = versionNode.GetAttribute("android_check_ver");
        string androidOnlineVersion = versionNode.GetAttribute("android_online_ver");
        string platformTestVersion = versionNode.GetAttribute("platform_test_ver");

        bool isValidVersion = false;

        // Only this fixed client version string is compared. The first of the three attributes
        // that matches, in this order, picks which server-list element is read; no match leads to
        // the upgrade branch.
        if ("1.7.0" == androidCheckVersion)
        {
            isValidVersion = true;
            serverListStr = "ios_check_server_list";
        }
        else if ("1.7.0" == androidOnlineVersion)
        {
            isValidVersion = true;
            serverListStr = "online_server_list";
        }
        else if ("1.7.0" == platformTestVersion)
        {
            isValidVersion = true;
            serverListStr = "platform_test_server_list";
        }

        if (isValidVersion == true)
        {
            List<string> hiddenKeys = new List<string>();
            // Keys are taken from the string attribute of each child; a missing hidden_keys
            // element leaves the list empty, so status 5 then blocks every client.
            if (XmlRoot.SelectSingleNode("hidden_keys") != null)
            {
                XmlNodeList hiddenKeysNodes = XmlRoot.SelectSingleNode("hidden_keys").ChildNodes;
                foreach (XmlElement item in hiddenKeysNodes)
                {
                    string key = item.GetAttribute("string");
                    hiddenKeys.Add(key);
                }
            }

            XmlNodeList serverListNodes = XmlRoot.SelectSingleNode(serverListStr).ChildNodes;
            // Each entry overwrites WebUrl, ResourceUrl and, when parseable, RemoteResourceVersion
            // on GameManager, so with several entries the last one processed wins.
            foreach (XmlElement item in serverListNodes)
            {
                string infoNumber = item.GetAttribute("number");
                string infoName = item.GetAttribute("server_name");
                int infoStatus = System.Convert.ToInt32(item.GetAttribute("status"));
                string infoMaintainDesc = item.GetAttribute("maintain_desc");
                string resourceVersionStr = item.GetAttribute("resource_version");
                string ip_port = item.GetAttribute("game");
                string infoResourceUrl = item.GetAttribute("resource");

                GameManager.Instance.WebUrl = ip_port;
                GameManager.Instance.ResourceUrl = infoResourceUrl;

                int resourceVersion = 0;
                // A missing or non-numeric resource_version leaves RemoteResourceVersion
                // unchanged.
                if (int.TryParse(resourceVersionStr, out resourceVersion))
                {
                    GameManager.Instance.RemoteResourceVersion = resourceVersion;
                }

                // Status 5 blocks with the maintenance text unless the hidden keys contain
                // serverHiddenKey; status 4 blocks unless the marker file exists under
                // persistentDataPath. Each early exit disposes the request first.
                if (infoStatus == 5)
                {
                    if (hiddenKeys.Contains(serverHiddenKey) == false)
                    {
                        ShowNetErrorDialog(infoMaintainDesc);
                        srv_www.Dispose();
                        yield break;
                    }
                }
                else if (infoStatus == 4)
                {
                    if (File.Exists(Application.persistentDataPath + "/chrysanthemum") == false)
                    {
                        ShowNetErrorDialog(infoMaintainDesc);
                        srv_www.Dispose();
                        yield break;
                    }
                }
            }

            // Reached only when no entry blocked; GameManager.Init then takes over the local file
            // check.
            srv_www.Dispose();

            SetInfo("正在检查本地文件");
            GameManager.Instance.Init();
        }
        else
        {
            //XML版本号错误

            XmlElement packageUpdateNode = (XmlElement)XmlRoot.SelectSingleNode("package_update");

            string url = string.Empty;
            string text = "版本号错误";
            string btnText = "确认";

            // Takes the first package_update child whose channel_name is android_uc; without one,
            // the dialog keeps the default text and an empty URL.
            foreach (XmlElement item in packageUpdateNode.ChildNodes)
            {
                string channelName = item.GetAttribute("channel_name");
                if (channelName == "android_uc")
                {
                    url = item.GetAttribute("download");
                    text = item.GetAttribute("text_prompt");
                    btnText = item.GetAttribute("btn_prompt");
                    break;
                }
            }

            ShowAppUpgradeDialog(url, text, btnText);
            srv_www.Dispose();
            yield break;
        }
    }

    void ShowAppUpgradeDialog( string url, string text, string btnText)
    {
        MessageBox.SetActive(true);
        MessageContent.text = text;
        MessageButtonLabel.text = btnText;

        mUpgradeAppUrl = url;
    }

    public void ShowNetErrorDialog( string text )
    {
        // Clearing the URL makes the message button restart the game.
        MessageBox.SetActive(true);
        MessageContent.text = text;
        MessageButtonLabel.text = "确认";

        mUpgradeAppUrl = null;
    }

    public bool IsUpdatePermitted()
    {
        return mUpdatePermitted;
    }

    void ReStartGame()
    {
        // GameManager is destroyed explicitly before the reload; ShareManager survives it through
        // DontDestroyOnLoad.
        Destroy(GameManager.Instance.gameObject);
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
    }

    public void Wait3rdPlatformEnd()
    {
        // Called by ShareManager on authorization or user-info success; clearing the flag stops
        // the timeout in Update.
        mIsWaiting3rdPlatform = false;
        SetInfo("第三方账号登录");
    }

    void ShowLoginEntry()
    {
        // Hides every start control, including the close button, then leaves login to
        // GameManager.YijieLogin.
        GameStartButtons.SetActive(false);
        Select3rdPlatformPanel.SetActive( false );
        ButtonClose3rdPlatformPanel.SetActive(false);

        GameManager.Instance.YijieLogin();
        SetInfo("第三方账号登录");
    }


    void setButtonColor(GameObject go,bool enable)
    {
        // A null object returns at once, and a missing UISprite or BoxCollider is skipped.
        if (go == null)
            return;

        UISprite button = go.GetComponent<UISprite>();
        if (button != null)
        {
            Color c = button.color;
            if (enable)
            {
                c.r = 255;
                c.g = 255;
                c.b = 255;
                c.a = 255;
            }
            else
            {
                c.r = 0;
                c.g = 0;
                c.b = 0;
                c.a = 255;
            }
            button.color = c;
        }

        // Disabling the collider stops the button from receiving clicks.
        BoxCollider bc = go.GetComponent<BoxCollider>();
        if (bc != null)
            bc.enabled = enable;
    }
}
