/*
 * Exercises third-party sign-in and sharing through ShareSDK. SHARE_USER_ID and SHARE_TOKEN supply
 * the account the SDK answers with. SignedIn sets them after building the World, whose constructor
 * clears them, and then starts to Lua. Tests click start-screen buttons or call the SDK's handler
 * delegates directly. They read EnterGame lines, whose first field is the game's platform number,
 * and OnShareResult lines from the log.
 */
using System.Collections;
using System.IO;
using cn.sharesdk.unity3d;
using SimpleFramework.Manager;
using Xunit;

public class ShareTests
{
    static World SignedIn(string user)
    {
        World w = new World();
        World.Env("SHARE_USER_ID", user);
        World.Env("SHARE_TOKEN", user == null ? null : "token-" + user);
        w.StartToLua();
        return w;
    }

    [Fact]
    public void WechatAndQQSignInEnterTheGame()
    {
        using (World w = new World())
        {
            World.Env("SHARE_USER_ID", "wx1");
            World.Env("SHARE_TOKEN", "token-wx1");
            w.Start();
            w.UntilShows("QueryBox SetActive True");
            // The platform panel opens and closes while the update query is still up, before Lua
            // starts.
            World.Click("Button3rdPlatformStart");
            Assert.True(World.Find("Select3rdPlatformPanel").activeSelf);
            World.Click("ButtonClose3rdPlatformPanel");
            Assert.False(World.Find("Select3rdPlatformPanel").activeSelf);
            World.Click("QueryConfirmButton");
            w.UntilShows("OnForceUserLogout");
            World.Click("ButtonWechart");
            Assert.Contains("Info: 微信账号登入", w.Log);
            // WeChat sign-in enters with platform 2, and the third-party login message follows the
            // WeChat one.
            w.UntilShows("GameManager.EnterGame\t2\twx1\ttoken-wx1");
            Assert.Contains("Info: 第三方账号登录", w.Log.Substring(w.Log.IndexOf("微信账号登入")));
            World.Click("ButtonQQ");
            w.UntilShows("GameManager.EnterGame\t1\twx1\ttoken-wx1");
            // Save data is platform|user|token, here from the later QQ sign-in with platform 1.
            Assert.Equal("1|wx1|token-wx1", GameManager.Instance.GetLuaSaveData());
        }
    }

    [Fact]
    public void SignInWithoutAccountFailsAndShowsTheButtonsAgain()
    {
        using (World w = SignedIn(null))
        {
            World.Click("ButtonQQ");
            // With no account, the sign-in ends in the error message and the start buttons are
            // shown again.
            w.UntilShows("Info: 操作出错");
            Assert.True(World.Find("GameStartButtons").activeSelf);
            Assert.DoesNotContain("GameManager.EnterGame", w.Log);
        }
    }

    [Fact]
    public void NoAnswerWithinSevenSecondsTimesOut()
    {
        using (World w = SignedIn("wx1"))
        {
            // With showUserHandler cleared, no user answer arrives, so only the timeout can end
            // the sign-in.
            World.Find("ShareSDKHandler(Clone)").GetComponent<ShareSDK>().showUserHandler = null;
            World.Click("ButtonWechart");
            // At 60 frames per simulated second, six seconds pass without a timeout and the
            // seventh brings it.
            World.Frames(60 * 6);
            Assert.DoesNotContain("操作超时", w.Log);
            World.Frames(60);
            Assert.Contains("Info: 操作超时", w.Log);
        }
    }

    [Fact]
    public void SavedAccountSignsInByItselfAndBindSignsInAgain()
    {
        using (World w = SignedIn("qq7"))
        {
            GameManager.Instance.Save("1|qq7|token-qq7");
            // Clicking MessageButton restarts the game, and the saved platform 1 account then
            // signs in without a click.
            World.Click("MessageButton");
            w.UntilShows("Info: 第三方平台登录");
            w.UntilShows("GameManager.EnterGame\t1\tqq7\ttoken-qq7");
            // Binding platform 2 signs in again under that platform.
            GameManager.Instance.Bind3rdPlatform_CSharp(2);
            w.UntilShows("GameManager.EnterGame\t2\tqq7\ttoken-qq7");
        }
    }

    [Fact]
    public void SharingEndsInLuaOnShareResult()
    {
        using (World w = SignedIn("wx1"))
        {
            GameManager.Instance.ShareContentWithLocalImage("标题", "内容", true, "");
            World.Frames(10);
            // The capture file is not on disk after ten frames, yet the share still succeeds and
            // logs that path.
            Assert.False(File.Exists(GameManager.Instance.GetFullCaptureFileName()));
            w.UntilShows("GameManager.OnShareResult\tSuccess");
            Assert.Contains("\"imagePath\":\"" + GameManager.Instance.GetFullCaptureFileName() + "\"", w.Log);
            Assert.Contains("\"title\":\"标题\"", w.Log);
            GameManager.Instance.ShareContentWithOnlineImage("t", "x", "http://127.0.0.1/a.png");
            // Each share adds one Success line, so Split lengths 3, 4 and 5 mark the second to
            // fourth shares.
            w.Until(() => w.Log.Split("OnShareResult\tSuccess").Length == 3);
            GameManager.Instance.ShareGameToFriend("t", "x", true, "", "http://127.0.0.1/game");
            w.Until(() => w.Log.Split("OnShareResult\tSuccess").Length == 4);
            // With true, the friend share goes to QQ.
            Assert.Contains("ShareSDK share to QQ", w.Log);
            GameManager.Instance.ShareGameToFriend("t", "x", false, "http://127.0.0.1/a.png", "http://127.0.0.1/game");
            w.Until(() => w.Log.Split("OnShareResult\tSuccess").Length == 5);

            ShareSdkResult result = ShareSdkResult.None;
            // A local image that does not exist makes DoShare report Fail to its callback.
            ShareManager.Instance.DoShare(r => result = r, ShareManager.Instance.CreateShareContentWithLocalImage("t", "x", "/no/such.png"));
            w.Until(() => result == ShareSdkResult.Fail);
        }
    }

    [Fact]
    public void FailureAndCancelAnswersShowTheButtonsOrReachLua()
    {
        using (World w = SignedIn("wx1"))
        {
            ShareSDK sdk = World.Find("ShareSDKHandler(Clone)").GetComponent<ShareSDK>();
            Hashtable error = new Hashtable { { "msg", "m" }, { "stack", "s" } };
            // The handlers are called directly here, and an auth failure shows the error message.
            sdk.authHandler(1, ResponseState.Fail, PlatformType.QQ, error);
            Assert.Contains("Info: 操作出错", w.Log);
            foreach (ShareSDK.EventHandler handler in new[] { sdk.authHandler, sdk.showUserHandler })
            {
                // The buttons are hidden first, so each Cancel answer is seen to show them again.
                World.Find("GameStartButtons").SetActive(false);
                handler(1, ResponseState.Cancel, PlatformType.QQ, error);
                Assert.True(World.Find("GameStartButtons").activeSelf);
            }
            Assert.Contains("Info: 操作取消", w.Log);
            // An auth Success for WeChat carries on to the user query and enters with platform 2.
            sdk.authHandler(1, ResponseState.Success, PlatformType.WeChat, new Hashtable());
            w.UntilShows("GameManager.EnterGame\t2\twx1");
            GameManager.Instance.ShareContentWithOnlineImage("t", "x", "u");
            sdk.shareHandler(1, ResponseState.Cancel, PlatformType.QQ, error);
            Assert.Contains("GameManager.OnShareResult\tCancel", w.Log);
        }
    }

    [Fact]
    public void PlatformTypesMapToTheGamesOwnNumbersAndBack()
    {
        foreach (PlatformType type in new[] { PlatformType.QQ, PlatformType.WeChat })
        {
            Assert.Equal(type, ShareManager.GetPlatformTypeFromSelfDefine(ShareManager.GetSelfDefineByPlatformType(type)));
        }
        // WeChat maps to 2, a platform with no mapping gives 0, and the unknown number 13 gives
        // PlatformType 0.
        Assert.Equal(2, ShareManager.GetSelfDefineByPlatformType(PlatformType.WeChat));
        Assert.Equal(0, ShareManager.GetSelfDefineByPlatformType(PlatformType.Facebook));
        Assert.Equal((PlatformType)0, ShareManager.GetPlatformTypeFromSelfDefine(13));
    }
}
