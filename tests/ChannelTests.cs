/*
 * Drives the channel sign-in path and checks what the game prints. Each test builds a World
 * through Channel, starts to Lua, then lets the start screen sign in by itself or calls
 * GameManager's channel callbacks directly with JSON from Login. Assertions count tab-separated
 * Lua call lines in the captured log, so a Split length minus one is an occurrence count.
 */
using System;
using System.IO;
using System.Linq;
using SimpleFramework;
using SimpleFramework.Manager;
using UnityEngine;
using Xunit;

public class ChannelTests
{
    /// <summary>
    /// The World is built before the variables are set because its constructor clears all four
    /// sign-in variables. A null user unsets both, which is the no-account case.
    /// </summary>
    static World Channel(string user)
    {
        World w = new World();
        World.Env("CHANNEL_USER_ID", user);
        World.Env("CHANNEL_TOKEN", user == null ? null : "tk&" + user);
        return w;
    }

    /// <summary>
    /// The user is spliced into the JSON unescaped, so it must hold no quote or backslash.
    /// </summary>
    static string Login(string user)
    {
        return "{\"result\":\"1\",\"userinfo\":{\"channelid\":\"c\",\"channeluserid\":\"" + user + "\",\"token\":\"t\",\"productcode\":\"p\"}}";
    }

    [Fact]
    public void ChannelSignInIsCheckedAndEntersTheGame()
    {
        using (World w = Channel("玩家 1"))
        {
            w.StartToLua();
            w.UntilShows("GameManager.EnterGame\t13\t玩家 1\ttk&玩家 1");
            // The user holds a space and non-ASCII text, so the uin parameter is compared with
            // ToUrlEncode's output, not the raw name.
            Assert.Contains("LoginCheck url:" + w.Url + "login/check.html?app=standin-product&sdk=standin-channel&uin=" + GameManager.ToUrlEncode("玩家 1"), w.Log);
            Assert.Contains("LoginCheck result:0", w.Log);
            // On a user's first sign-in, user data is cleared before the game is entered.
            Assert.True(w.Log.IndexOf("GameManager.ClearUserData") < w.Log.IndexOf("GameManager.EnterGame"));
            World.Frames(1);
            Assert.True(GameStartUI.Instance == null);

            // Configuring again restarts the game inside the same World. Three Split parts means
            // EnterGame for this user now appears twice, with a second check result of 0.
            Program.Configure(w.Url, World.DataPath);
            w.Until(() => w.Log.Split("GameManager.EnterGame\t13\t玩家 1").Length == 3);
            Assert.Equal(2, w.Log.Split("LoginCheck result:0").Length - 1);
            Assert.DoesNotContain("操作出错", w.Log);
        }
    }

    [Fact]
    public void NoChannelAccountOrARefusedCheckLogsOut()
    {
        using (World w = Channel(null))
        {
            w.StartToLua();
            Assert.Contains("GameManager.OnForceUserLogout\t登录失败", w.Log);
            File.WriteAllText(Path.Combine(w.Www, "refuse"), "1");
            AppConst.LoginCheckUrl = w.Url + "refuse";
            GameManager.Instance.YijieLoginCallback(Login("u1"));
            Assert.Contains("login check failed", w.Log);
            AppConst.LoginCheckUrl = w.Url + "no-such-check";
            GameManager.Instance.YijieLoginCallback(Login("u1"));
            foreach (string answer in new[] { "not json", "{\"result\":\"1\"}", "{\"result\":\"2\"}" }) GameManager.Instance.YijieLoginCallback(answer);
            // Six forced logouts: one from the start with no account, one each for the refused and
            // the unreachable check, and three for the malformed answers.
            Assert.Equal(6, w.Log.Split("OnForceUserLogout\t登录失败").Length - 1);
            Assert.Contains("result JSON error", w.Log);
            Assert.Contains("does not contain \"userinfo\"", w.Log);
            Assert.DoesNotContain("EnterGame", w.Log);
        }
    }

    [Fact]
    public void AnotherUserSwitchesAndLogoutsAreForcedUnlessFromTheGame()
    {
        using (World w = Channel("u1"))
        {
            w.StartToLua();
            w.UntilShows("GameManager.EnterGame\t13\tu1");
            GameManager.Instance.YijieLoginCallback(Login("u1"));
            // Signing in again as the same user enters the game a second time but clears user data
            // only once.
            Assert.Equal(2, w.Log.Split("GameManager.EnterGame\t13\tu1").Length - 1);
            Assert.Single(w.Log.Split("ClearUserData").Skip(1));
            GameManager.Instance.YijieLoginCallback(Login("u2"));
            Assert.Contains("GameManager.OnForceUserLogout\t用户切换账号", w.Log);
            // A logout started by the game does not force a logout back into Lua. YijieLogout from
            // the channel does.
            GameManager.Instance.UserLogout();
            World.Frames(2);
            Assert.DoesNotContain("用户登出账号", w.Log);
            GameManager.Instance.YijieLogout();
            World.Frames(2);
            Assert.Contains("GameManager.OnForceUserLogout\t用户登出账号", w.Log);
        }
    }

    [Fact]
    public void UserDataGoesToTheChannel()
    {
        using (World w = Channel(null))
        {
            w.StartToLua();
            GameManager.Instance.UploadUserDataToThirdPlatform("42", "阿明", "1700000000", "99", "createRole");
            Assert.Contains("SDK setData createRole {", w.Log);
            Assert.Contains("\"roleName\":\"阿明\"", w.Log);
            Assert.DoesNotContain("setRoleData", w.Log);
            GameManager.Instance.UploadUserDataToThirdPlatform("42", "阿明", "1700000000", "99", "enterServer");
            Assert.Contains("SDK setRoleData 42 阿明 1 1 一区", w.Log);
            Assert.Contains("SDK setData levelup {", w.Log);
        }
    }

    [Fact]
    public void AndroidHelpersReachTheActivity()
    {
        using (World w = Channel(null))
        {
            w.StartToLua();
            Program.Run("key Escape");
            World.Frames(1);
            Assert.Contains("Activity: showEndGameDialog", w.Log);
            Assert.Equal("1.7.0", GameManager.Instance.GetManifestVersionName());
            Assert.Equal(170, GameManager.Instance.GetManifestVersionCode());
            Assert.Equal("{\"platform\":2}", GameManager.Instance.Refresh3rdPlatformLoginInfo(2));
        }
    }

    [Fact]
    public void NotificationsAreScheduledAndClearedOnResume()
    {
        using (World w = Channel(null))
        {
            w.StartToLua();
            GameManager.Instance.NotificationMessage("a", 600);
            GameManager.Instance.NotificationMessage("past", -1);
            // Entry 1 holds the delay in seconds, and the range allows for time spent since
            // scheduling. The negative delay adds no entry.
            Assert.InRange(LocalNotification.pending[1].Key, 598, 600);
            Assert.Single(LocalNotification.pending);
            GameManager.Instance.NotificationMessage("passed hour", 0, false);
            // Entry 2's delay must lie between the seconds left until midnight, less two for
            // elapsed time, and one day.
            Assert.InRange(LocalNotification.pending[2].Key, (DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds - 2, 86400);
            // Hour 23 is still ahead only before 23:00, so this check is skipped later in the day.
            if (DateTime.Now.Hour < 23)
            {
                GameManager.Instance.NotificationMessage("b", 23, true);
                Assert.InRange(LocalNotification.pending[3].Key, (DateTime.Today.AddHours(23) - DateTime.Now).TotalSeconds - 2, 86400);
            }
            Program.Run("pause");
            Program.Run("resume");
            Assert.Empty(LocalNotification.pending);
            Assert.Contains("GameManager.OnApplicationPause\tfalse", w.Log);
        }
    }

    [Fact]
    public void ToUrlEncodeKeepsLettersAndDigitsAndEncodesTheRestAsUtf8()
    {
        // Space becomes %20, '/' becomes %2f in lowercase hex, and 中 becomes its three UTF-8 bytes
        // e4 b8 ad.
        Assert.Equal("aZ9%20%2f%e4%b8%ad", GameManager.ToUrlEncode("aZ9 /中"));
    }
}
