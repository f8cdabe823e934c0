/*
 * Tests the resource update. The server's files.txt lists name|md5|size lines, and the game asks
 * with the total size, downloads into Util.DataPath and writes ResourceVersion.txt. A missing
 * version file or a changed local file brings the question back. Run posts events straight to
 * ThreadManager to check MD5 checking and downloads on their own.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleFramework;
using SimpleFramework.Manager;
using Xunit;

public class UpdateTests
{
    static string[] ServerFiles(World w)
    {
        return File.ReadAllLines(Path.Combine(w.Www, "Android", "files.txt"));
    }

    static string Query(string[] lines)
    {
        // Sizes are summed in bytes and shown in MB with two decimals. For a total of 1572864
        // bytes, 1572864 / 1048576 = 1.5, which is shown as 【1.50MB】.
        double mb = lines.Sum(l => long.Parse(l.Split('|')[2])) / 1048576.0;
        return "检测到【" + mb.ToString("0.00") + "MB】文件需要更新，是否继续？";
    }

    [Fact]
    public void UpdateAsksWithTheSizeThenDownloadsAndWritesTheVersion()
    {
        using (World w = new World())
        {
            w.Start();
            w.UntilShows(Query(ServerFiles(w)));
            World.Click("QueryConfirmButton");
            w.UntilShows("加载游戏资源");
            Assert.Contains("文件更新中", w.Log);
            foreach (string line in ServerFiles(w))
            {
                string name = line.Split('|')[0];
                // Each listed file must match the server's copy byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(w.Www, "Android", name)), File.ReadAllBytes(Util.DataPath + name));
            }
            // The version written is 2, the same value StartToLua writes to skip the update.
            Assert.Equal("2", File.ReadAllText(Util.DataPath + "ResourceVersion.txt"));
            Assert.Equal(1f, World.Find("UpdateBar").GetComponent<UISprite>().fillAmount);
            Assert.NotNull(Facade.Instance.GetManager<MusicManager>(ManagerName.Music).sounds["BGM_main"]);
        }
    }

    [Fact]
    public void NextStartSkipsTheUpdateAndLaterFetchesOnlyAChangedFile()
    {
        using (World w = new World())
        {
            w.Start();
            w.UntilShows("QueryBox SetActive True");
            World.Click("QueryConfirmButton");
            w.UntilShows("加载游戏资源");
            // MessageButton restarts the game, and with the version file in place no second query
            // appears.
            World.Click("MessageButton");
            w.Until(() => w.Log.Split("加载游戏资源").Length == 3);
            Assert.Single(w.Log.Split("QueryBox SetActive True").Skip(1));

            string changed = ServerFiles(w)[1];
            // Overwriting one downloaded file and deleting the version file makes the next start
            // check again.
            File.WriteAllText(Util.DataPath + changed.Split('|')[0], "changed");
            File.Delete(Util.DataPath + "ResourceVersion.txt");
            World.Click("MessageButton");
            w.Until(() => w.Log.Split("QueryBox SetActive True").Length == 3);
            World.Click("QueryConfirmButton");
            w.Until(() => w.Log.Split("加载游戏资源").Length == 4);
            // Four Split parts means three downloading>> lines across both updates.
            Assert.Equal(4, w.Log.Split("downloading>>").Length);
        }
    }

    [Fact]
    public void CancelRestartsTheScene()
    {
        using (World w = new World())
        {
            w.Start();
            w.UntilShows("QueryBox SetActive True");
            GameManager old = GameManager.Instance;
            // Cancelling replaces the GameManager, and the query shows again on the new start.
            World.Click("QueryCancelButton");
            w.Until(() => GameManager.Instance != null && GameManager.Instance != old);
            w.Until(() => w.Log.Split("QueryBox SetActive True").Length == 3);
        }
    }

    [Fact]
    public void MissingFilesListOrFileShowsUpdateFailedAndItsButtonRestarts()
    {
        using (World w = new World())
        {
            string list = Path.Combine(w.Www, "Android", "files.txt");
            // Without files.txt the update fails before any query.
            File.Move(list, list + ".kept");
            w.Start();
            w.UntilShows("MessageContent: 更新失败");
            Assert.Contains("更新失败!>", w.Log);
            Assert.DoesNotContain("QueryBox SetActive True", w.Log);
            File.Move(list + ".kept", list);
            // With the list back but its first file gone from the server, the query appears and
            // the download fails. The version file is then not written.
            File.Delete(Path.Combine(w.Www, "Android", ServerFiles(w)[0].Split('|')[0]));
            World.Click("MessageButton");
            w.UntilShows("QueryBox SetActive True");
            World.Click("QueryConfirmButton");
            w.Until(() => w.Log.Split("MessageContent: 更新失败").Length == 3);
            Assert.False(File.Exists(Util.DataPath + "ResourceVersion.txt"));
        }
    }

    /// <summary>
    /// Posts one event to ThreadManager and collects every answer. The callback can run on another
    /// thread, so the list is locked. Waiting ends at the first answer that is not progress, an MD5
    /// match or an empty entry, or at four answers.
    /// </summary>
    static List<NotiData> Run(World w, string key, params object[] param)
    {
        List<NotiData> answers = new List<NotiData>();
        ThreadEvent ev = new ThreadEvent();
        ev.Key = key;
        ev.evParams.AddRange(param);
        Facade.Instance.GetManager<ThreadManager>(ManagerName.Thread).AddEvent(ev, data => { lock (answers) answers.Add(data); });
        w.Until(() => { lock (answers) return answers.Any(a => a.evName != NotiConst.UPDATE_PROGRESS && a.evName != NotiConst.MD5_MATCH && a.evName != NotiConst.MD5_EMPTY) || answers.Count == 4; });
        return answers;
    }

    [Fact]
    public void CheckMD5AnswersEachEntryOnce()
    {
        using (World w = new World())
        {
            w.Start();
            w.Until(() => GameManager.Instance != null && GameManager.Instance.ResourceUrl == w.Url);
            string dir = Path.Combine(World.DataPath, "md5") + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "same.txt", "abc");
            File.WriteAllText(dir + "other.txt", "abd");
            // The MD5 of "abc", so same.txt matches and other.txt, holding abd, does not.
            string md5 = "900150983cd24fb0d6963f7d28e17f72";
            // The blank line yields MD5Empty, and missing.txt has no local file.
            string text = "same.txt|" + md5 + "|3\n\nother.txt|" + md5 + "|3\nmissing.txt|" + md5 + "|2097152";
            List<NotiData> answers = Run(w, NotiConst.CHECK_MD5, dir, text);
            // Run can return at the first MD5NotMatch, so this waits for the fourth answer.
            w.Until(() => { lock (answers) return answers.Count == 4; });
            Assert.Equal(new[] { "MD5Match", "MD5Empty", "MD5NotMatch", "MD5NotMatch" }, answers.Select(a => a.evName));
            // The size of 2097152 bytes is reported as 2.0 MB. The URL is the server root plus
            // Android/ and the name.
            Assert.Equal(new object[] { dir + "missing.txt", w.Url + "Android/missing.txt", 2.0, md5 }, answers[3].evParams);
            Assert.Equal(dir + "other.txt", answers[2].evParams[0]);
        }
    }

    [Fact]
    public void DownloadReportsProgressInMBThenTheFileAsGiven()
    {
        using (World w = new World())
        {
            w.Start();
            w.Until(() => GameManager.Instance != null);
            byte[] content = new byte[20000];
            File.WriteAllBytes(Path.Combine(w.Www, "big.bin"), content);
            string file = World.DataPath + "/down/big.bin";
            List<NotiData> answers = Run(w, NotiConst.UPDATE_DOWNLOAD, w.Url + "big.bin", file, "");
            Assert.Equal(NotiConst.UPDATE_DOWNLOAD, answers.Last().evName);
            Assert.Equal(file, answers.Last().evParams[0]);
            // Progress values are MB per step and must add up to 20000 / 1048576 to nine decimal
            // places.
            Assert.Equal(20000 / 1048576.0, answers.Where(a => a.evName == NotiConst.UPDATE_PROGRESS).Sum(a => (double)a.evParams[0]), 9);
            Assert.Equal(content, File.ReadAllBytes(file));
            // The download task is idle again once the file is written.
            Assert.True(Facade.Instance.GetManager<ThreadManager>(ManagerName.Thread).HasIdleDownloadTask());
        }
    }
}
