/*
 * Checks the start screen before Lua. It fetches serverlist.xml from the served copy, reads the
 * local save and checks files. It stops for server status, a version mismatch or an unreachable
 * server, and it adopts a save only when the save's key is this device's id.
 */
using System.IO;
using SimpleFramework.Manager;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Edits only this World's copy of the list. It must run before Start, since the list is
    /// fetched at start.
    /// </summary>
    static void EditServerList(World w, string from, string to)
    {
        string file = Path.Combine(w.Www, "serverlist.xml");
        File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
    }

    [Fact]
    public void StartScreenGetsServerListThenReadsSaveAndChecksFiles()
    {
        using (World w = new World())
        {
            w.Start();
            w.UntilShows("正在下载资源列表");
            string log = w.Log;
            Assert.True(log.IndexOf("正在获取服务器信息") < log.IndexOf("正在检查本地文件"));
            Assert.Contains("正在读取本地存档", log);
            Assert.Equal(w.Url, GameManager.Instance.ResourceUrl);
            // The save file records this device's id.
            Assert.Contains("<机器码>" + SystemInfo.deviceUniqueIdentifier + "</机器码>", File.ReadAllText(Path.Combine(World.DataPath, "localSetting.dat")));
        }
    }

    [Fact]
    public void MaintenanceOrStoppedServerWithoutHiddenKeyShowsItsDescriptionAndGoesNoFurther()
    {
        foreach (string status in new[] { "4", "5" })
        {
            using (World w = new World())
            {
                // Status 3 in the list lets the start go on. Both 4 and 5 stop at the message box
                // before the file check.
                EditServerList(w, "status=\"3\"", "status=\"" + status + "\"");
                w.Start();
                w.UntilShows("MessageContent: 服务器维护中，请稍后再来");
                Assert.True(World.Find("MessageBox").activeSelf);
                Assert.Equal(w.Url, GameManager.Instance.ResourceUrl);
                Assert.DoesNotContain("正在检查本地文件", w.Log);
            }
        }
    }

    [Fact]
    public void WrongVersionShowsUpgradeDialogWhoseButtonOpensTheDownload()
    {
        using (World w = new World())
        {
            // The game's own version is 1.7.0, so an online version of 1.8.0 brings the upgrade
            // dialog.
            EditServerList(w, "android_online_ver=\"1.7.0\"", "android_online_ver=\"1.8.0\"");
            w.Start();
            w.UntilShows("MessageContent: 发现新版本，请下载安装");
            Assert.Contains("MessageButtonLabel: 下载", w.Log);
            World.Click("MessageButton");
            Assert.Contains("OpenURL " + w.Url + "download/game.apk", w.Log);
        }
    }

    [Fact]
    public void UnreachableServerShowsErrorAndItsButtonRestarts()
    {
        using (World w = new World())
        {
            File.Delete(Path.Combine(w.Www, "serverlist.xml"));
            w.Start();
            w.UntilShows("MessageContent: 获取服务器信息失败");
            GameManager old = GameManager.Instance;
            World.Click("MessageButton");
            w.Until(() => GameManager.Instance != null && GameManager.Instance != old);
            // The restart destroys the old GameManager, so Unity's == null holds. The new one
            // fails again, giving a second message.
            Assert.True(old == null);
            w.Until(() => w.Log.Split("获取服务器信息失败").Length == 3);
        }
    }

    [Fact]
    public void SaveIsAdoptedOnlyFromThisDevice()
    {
        using (World w = new World())
        {
            XmlSaver saver = new XmlSaver();
            string file = Path.Combine(World.DataPath, "localSetting.dat");
            foreach (string device in new[] { "another-device", SystemInfo.deviceUniqueIdentifier })
            {
                GameData data = new GameData { key = device, luaSaveData = "0|saved|" };
                saver.CreateXML(file, saver.SerializeObject(data, typeof(GameData)));
                LocalDataManager.Instance.InitLocalDataManagerAndLoad();
                // A save from another device is dropped to an empty string. Either way the key is
                // rewritten to this device's id.
                Assert.Equal(device == "another-device" ? "" : "0|saved|", LocalDataManager.Instance.gameData.luaSaveData);
                Assert.Equal(SystemInfo.deviceUniqueIdentifier, LocalDataManager.Instance.gameData.key);
            }
        }
    }
}
