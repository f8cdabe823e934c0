/*
 * Drives game startup. It loads local saves and compares a locally stored resource version with a
 * remote one. When the versions differ, it downloads a file list, has a worker check MD5s, asks
 * the start UI for permission, queues downloads and polls until all finish before initializing
 * resources. Worker results come back through OnThreadCompleted, which fills updateMap, the
 * counters and downloadingFiles that the coroutines poll each frame. Once Lua is started, Update,
 * LateUpdate and FixedUpdate are forwarded to it. Other public methods bridge Lua to local
 * notifications, sharing, Android activity calls and a native login library.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LuaInterface;
using cn.sharesdk.unity3d;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace SimpleFramework.Manager {
    /// <summary>
    /// 初始化游戏管理器
    /// </summary>
    public class GameManager : LuaBehaviour {

        /// <summary>
        /// Local paths whose download is queued but not yet reported done. BeginDownload adds to it
        /// and OnFileDownloaded removes from it, both under a lock on the list. Empty means every
        /// queued download has finished.
        /// </summary>
        private List<string> downloadingFiles = new List<string>();
        /// <summary>   
        /// 需要下载的文件
        /// </summary>
        private Dictionary<string, UpdateFileInfo> updateMap = new Dictionary<string, UpdateFileInfo>();

        /// <summary>
        /// Set in Awake and cleared in OnDestroy. Code that runs before Awake or after destruction
        /// sees null.
        /// </summary>
        public static GameManager Instance = null;

        /// <summary>
        /// Web Base URL
        /// </summary>
        private string mWebUrl = string.Empty;

        public string WebUrl
        {
            get
            {
                return mWebUrl;
            }
            set
            {
                mWebUrl = value;
            }
        }

        /// <summary>
        /// Resource Base URL
        /// </summary>
        private string mResourceUrl = string.Empty;

        public string ResourceUrl
        {
            get
            {
                return mResourceUrl;
            }
            set
            {
                mResourceUrl = value;
            }
        }

        /// <summary>
        /// Used when no version file can be read. Because the remote version also starts at 1, a
        /// missing file with an unchanged remote version skips the update.
        /// </summary>
        private int mDefaultResourceVersion = 1;

        /// <summary>
        /// Compared with the locally stored version in CheckResourceVersion. It is also the value
        /// that WriteResourceVersion saves, so it must be set before CheckExtractResource runs.
        /// </summary>
        private int mRemoteResourceVersion = 1;
        public int RemoteResourceVersion
        {
            get
            {
                return mRemoteResourceVersion;
            }
            set
            {
                mRemoteResourceVersion = value;
            }
        }

        /// <summary>
        /// Appended directly to Util.DataPath, so DataPath must end with a separator.
        /// </summary>
        private string mResourceVersionFileName = "ResourceVersion.txt";

        void Awake()
        {
            Instance = this;

            // Creates the share handler from a prefab only when none exists yet. This keeps later
            // scene loads from making duplicates.
            if (ShareManager.Instance == null)
            {
                GameObject prefab = Resources.Load("Prefab/ShareSDKHandler") as GameObject;
                GameObject.Instantiate(prefab);
            }
        }

        /// <summary>
        /// 初始化加载第三方资源
        /// </summary>
        public void Init()
        {
            // Keeps this manager across scene loads, because its coroutines and callbacks outlive
            // the start scene.
            DontDestroyOnLoad(gameObject);

            GameStartUI.Instance.SetInfo("正在读取本地存档");
            // Local saves are loaded before the resource check. This way, code reached from the
            // check can already read save data.
            LocalDataManager.Instance.InitLocalDataManagerAndLoad();

            // May start the update coroutine, which then runs over later frames. The lines below
            // therefore execute before any download completes.
            CheckExtractResource();   //释放资源
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Application.targetFrameRate = 60;  //设置帧率

            AudioClip bgm1 = Resources.Load("Audio/BGM_main") as AudioClip;
            MusicManager.Add("BGM_main", bgm1);
        }

        /// <summary>
        /// Idempotent: it looks up an object named "GUI" and instantiates the prefab only when none
        /// exists. The new object is renamed to "GUI" so the next call finds it instead of the
        /// "(Clone)" name.
        /// </summary>
        public void InitGui()
        {
            string gename = "GUI";
            GameObject go = GameObject.Find(gename);
            if (go != null)
            {
                return;
            }

            GameObject prefab = Util.LoadPrefab(gename);
            go = GameObject.Instantiate(prefab) as GameObject;
            go.name = gename;
        }

        public void CheckExtractResource()
        {
            // Only the version check runs here. The first-time extraction coroutine is not started
            // from this path.
            CheckResourceVersion();
        }

        /// <summary>
        /// 读取资源版本
        /// </summary>
        public void CheckResourceVersion()
        {
            // Example: the local file holds "3" and RemoteResourceVersion is 4, so the update
            // coroutine runs. If both are 4, resources initialize directly. Any difference,
            // including a lower remote number, triggers the update.
            int version = ReadResourceVersion();
            if (version != mRemoteResourceVersion)
            {
                StartCoroutine(OnUpdateResource());
            }
            else
            {
                ResManager.initialize(OnResourceInited);
            }
        }

        /// <summary>
        /// Falls back to mDefaultResourceVersion when the directory or file is missing or the text
        /// is not an integer. Whitespace around the number is accepted, because int.TryParse allows
        /// leading and trailing white space by default.
        /// </summary>
        private int ReadResourceVersion()
        {
            if (!System.IO.Directory.Exists(Util.DataPath))
            {
                return mDefaultResourceVersion;
            }

            string resourceVersionFile = Util.DataPath + mResourceVersionFileName;
            if (!File.Exists(resourceVersionFile))
            {
                return mDefaultResourceVersion;
            }

            string versionText = File.ReadAllText(resourceVersionFile);
            int versionCode = 0;
            if (int.TryParse(versionText, out versionCode))
            {
                return versionCode;
            }

            return mDefaultResourceVersion;
        }

        /// <summary>
        /// Creates the data directory if needed, then overwrites the file with the remote version.
        /// It is called only from OnResourceInited, so an interrupted update leaves the old number
        /// and the next launch retries.
        /// </summary>
        private void WriteResourceVersion()
        {
            if (!Directory.Exists(Util.DataPath))
            {
                Directory.CreateDirectory(Util.DataPath);
            }

            string resourceVersionFile = Util.DataPath + mResourceVersionFileName;
            File.WriteAllText(resourceVersionFile, mRemoteResourceVersion.ToString());
        }

        //首次解压资源
        IEnumerator OnExtractResource()
        {
            string dataPath = Util.DataPath;  //数据目录
            string resPath = Util.AppContentPath(); //游戏包资源目录

            // Wipes the whole data directory first. Every previously extracted or downloaded file
            // is lost, and the following copies start from an empty folder.
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
            Directory.CreateDirectory(dataPath);

            string infile = resPath + "files.txt";
            string outfile = dataPath + "files.txt";
            if (File.Exists(outfile)) File.Delete(outfile);

            string message = "正在解包文件:>files.txt";
            facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);

            if (Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(infile);
                yield return www;

                if (www.isDone)
                {
                    File.WriteAllBytes(outfile, www.bytes);
                }
                yield return 0;
            }
            else File.Copy(infile, outfile, true);
            yield return new WaitForEndOfFrame();

            //释放所有文件到数据目录
            string[] files = File.ReadAllLines(outfile);
            foreach (var file in files)
            {
                string[] fs = file.Split('|');
                infile = resPath + fs[0];
                outfile = dataPath + fs[0];

                message = "正在解包文件:>" + fs[0];

                GameStartUI.Instance.SetInfo("正在解包文件", Path.GetFileNameWithoutExtension(infile));

                facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);

                // Creates nested directories so a path such as "lua/logic/x.lua" can be written
                // even when its parent folders are new.
                string dir = Path.GetDirectoryName(outfile);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                if (Application.platform == RuntimePlatform.Android)
                {
                    WWW www = new WWW(infile);
                    yield return www;

                    if (www.isDone)
                    {
                        File.WriteAllBytes(outfile, www.bytes);
                    }
                    yield return 0;
                }
                else
                {
                    if (File.Exists(outfile)) File.Delete(outfile);
                    File.Copy(infile, outfile, true);
                }
                yield return new WaitForEndOfFrame();
            }
            message = "解包完成!!!";
            facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);

            yield return new WaitForSeconds(0.1f);
            message = string.Empty;
            // Extraction always hands off to the remote update, which re-checks each extracted
            // file against the server list.
            StartCoroutine(OnUpdateResource());
        }

        /// <summary>
        /// Guards downloadFileCurrentSize. OnThreadCompleted adds to it under the same lock while
        /// this coroutine reads it for the progress text.
        /// </summary>
        private static readonly object downloadFileCurrentSizeLockObj = new object();

        IEnumerator OnUpdateResource()
        {
            downloadingFiles.Clear();
            GameStartUI.Instance.SetInfo("正在下载资源列表");
            string dataPath = Util.DataPath;  //数据目录
            // The list is always requested from the "Android/" folder under ResourceUrl, whatever
            // the running platform.
            string url = ResourceUrl + "Android/";
            // A yyyyMMddHHmmss timestamp is added as a query value, so the list URL differs every
            // second and a cached copy is not served.
            string random = DateTime.Now.ToString("yyyyMMddHHmmss");
            string listUrl = url + "files.txt?v=" + random;

            WWW www = new WWW(listUrl);
            yield return www;
            // A failed list download reports failure with an empty file name and stops. The
            // version is not written, so the next start tries again.
            if (www.error != null)
            {
                OnUpdateFailed(string.Empty);
                yield break;
            }
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }

            string filesText = www.text;
            string[] files = filesText.Split('\n');
            string message = string.Empty;

            updateMap.Clear();
            MD5CheckedFileCount = 0;
            // Counts every line of the split text, including a trailing empty line. Each line must
            // produce exactly one MD5_* result in OnThreadCompleted, or the wait below never ends.
            MD5CheckFileTotalCount = files.Length;

            ThreadEvent md5CheckEvent = new ThreadEvent();
            md5CheckEvent.Key = NotiConst.CHECK_MD5;
            // The worker receives the data directory and the raw list text, and parses the lines
            // itself. Its findings come back as MD5_MATCH, MD5_NOT_MATCH or MD5_EMPTY events.
            object[] paramArray = new object[2] { dataPath, filesText };
            md5CheckEvent.evParams.AddRange(paramArray);
            ThreadManager.AddEvent(md5CheckEvent, OnThreadCompleted);

            while (MD5CheckedFileCount < MD5CheckFileTotalCount)
            {
                // Example: 45 of 150 lines checked gives floor(0.3 × 100) = 30%.
                GameStartUI.Instance.SetInfo(string.Format("正在校验文件 {0}%", Math.Floor((double)MD5CheckedFileCount / MD5CheckFileTotalCount * 100)), string.Empty);
                yield return new WaitForEndOfFrame();
            }

            // Sums only the mismatched files, so the size shown to the player covers just what
            // will be downloaded.
            downloadFileTotalSize = 0;
            foreach (KeyValuePair<string, UpdateFileInfo> item in updateMap)
            {
                downloadFileTotalSize += item.Value.size;
            }

            // Downloads wait until the start UI reports permission. The loop polls each frame and
            // never times out.
            GameStartUI.Instance.RequireUpdateResource(updateMap.Count, downloadFileTotalSize);
            while (!GameStartUI.Instance.IsUpdatePermitted())
            {
                yield return new WaitForEndOfFrame();
            }

            int downFileCount = 0;
            downloadFileCurrentSize = 0;

            foreach (KeyValuePair<string, UpdateFileInfo> item in updateMap)
            {
                string localfile = item.Key;
                 
                string fileUrl = item.Value.url;
                string fileMD5 = item.Value.md5;

                downFileCount++;
                lock (downloadFileCurrentSizeLockObj)
                {
                    // Progress is current bytes over total bytes. For example, 3.5e6 of 1e7 gives
                    // 35%. The lock keeps the read consistent with the additions in
                    // OnThreadCompleted.
                    GameStartUI.Instance.SetInfo(string.Format("文件更新中 {0}%", Math.Floor(downloadFileCurrentSize / downloadFileTotalSize * 100)), "下载中请勿退回桌面或切换app");
                }

                message = "downloading>>" + fileUrl;
                facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);

                // Throttles queuing: the next file is handed to ThreadManager only after it
                // reports a free download slot. Progress keeps updating meanwhile.
                while (!ThreadManager.HasIdleDownloadTask())
                {
                    lock (downloadFileCurrentSizeLockObj)
                    {
                        GameStartUI.Instance.SetInfo(string.Format("文件更新中 {0}%", Math.Floor(downloadFileCurrentSize / downloadFileTotalSize * 100)), "下载中请勿退回桌面或切换app");
                    }
                    yield return new WaitForEndOfFrame();
                }

                BeginDownload(fileUrl, localfile, fileMD5);

            }

            // Queuing all files does not mean they are done. This loop waits for downloadingFiles
            // to drain. It stops early on the first reported failure, which leaves the version
            // unwritten.
            while (!IsAllFileDownloaded())
            {
                if (mUpdateFailedFile != null)
                {
                    OnUpdateFailed(mUpdateFailedFile);
                    yield break;
                }
                lock (downloadFileCurrentSizeLockObj)
                {
                    GameStartUI.Instance.SetInfo(string.Format("文件更新中 {0}%", Math.Floor(downloadFileCurrentSize / downloadFileTotalSize * 100)), "下载中请勿退回桌面或切换app");
                }
                yield return new WaitForEndOfFrame();
            }
            message = "更新完成!!";
            facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);

            // Resource initialization runs only after every file is present. Its callback writes
            // the new version.
            ResManager.initialize(OnResourceInited);
        }

        /// <summary>
        /// Locks on the same list as BeginDownload and OnFileDownloaded, so the count is never read
        /// mid-update.
        /// </summary>
        bool IsAllFileDownloaded()
        {
            lock (downloadingFiles)
            {
                return downloadingFiles.Count == 0;
            }
        }
     
        /// <summary>
        /// 文件更新完毕后的处理
        /// </summary>
        /// <param name="filePath"></param>
        private void OnFileDownloaded(string filePath)
        {
            lock (downloadingFiles)
            {
                // The removal key is the first parameter of the UPDATE_DOWNLOAD event. It must
                // equal the local file string passed to BeginDownload, or the list never empties.
                if (downloadingFiles.Contains(filePath))
                {
                    downloadingFiles.Remove(filePath);
                }
            }

        }

        void BeginDownload(string url, string file,string md5)
        {
            //需要更新的文件
            lock (downloadingFiles)
            {
                // The file is recorded before the event is queued. A fast completion therefore
                // always finds its entry, and IsAllFileDownloaded cannot report empty while a
                // download is still pending.
                downloadingFiles.Add(file);
            }
            //线程下载
            object[] param = new object[] { url, file, md5};
            ThreadEvent ev = new ThreadEvent();
            ev.Key = NotiConst.UPDATE_DOWNLOAD;
            ev.evParams.AddRange(param);
            ThreadManager.AddEvent(ev, OnThreadCompleted);//线程下载
        }

        /// <summary>
        /// Bytes received so far across all files. It is a double so the progress division is not
        /// integer division.
        /// </summary>
        private double downloadFileCurrentSize;
        private double downloadFileTotalSize;
        private int MD5CheckedFileCount;
        private int MD5CheckFileTotalCount;
        /// <summary>
        /// Name of the first failed file reported by the download worker. It is checked only in the
        /// final wait loop of OnUpdateResource.
        /// </summary>
        private string mUpdateFailedFile;

        /// <summary>
        /// Single sink for all ThreadManager results, keyed by event name. The MD5 cases each
        /// advance MD5CheckedFileCount by one, which is what ends the check wait.
        /// </summary>
        void OnThreadCompleted(NotiData data)
        {
            switch (data.evName)
            {
                case NotiConst.UPDATE_EXTRACT:
                    break;
                case NotiConst.UPDATE_PROGRESS:
                    //已下载完成的文件大小加上之前未下载完成的。
                    GameStartUI.Instance.OnProgressUpdateResource((double)data.evParams[0]);
                    lock (downloadFileCurrentSizeLockObj)
                    {
                        downloadFileCurrentSize += (double)(data.evParams[0]);
                    }

                    break;
                case NotiConst.UPDATE_DOWNLOAD:
                    OnFileDownloaded(data.evParams[0].ToString());
                    break;
                case NotiConst.UPDATE_FAILED:
                    mUpdateFailedFile = data.evParams[0].ToString();
                    break;
                case NotiConst.MD5_MATCH:
                    MD5CheckedFileCount++;
                    break;
                case NotiConst.MD5_NOT_MATCH:

                    string fileName = data.evParams[0].ToString();
                    string fileUrl = data.evParams[1].ToString();
                    // The size arrives as text and is parsed with double.Parse. A malformed value
                    // throws here, before the counter is advanced.
                    double fileSize = double.Parse(data.evParams[2].ToString());
                    string fileMD5 = data.evParams[3].ToString();

                    // Locked on updateMap itself. The coroutine iterates the map only after all
                    // MD5 results are counted, so no additions overlap those loops.
                    lock (updateMap)
                    {
                        updateMap.Add(fileName, new UpdateFileInfo(fileUrl, fileSize, fileMD5));
                    }
                    MD5CheckedFileCount++;
                    break;
                case NotiConst.MD5_EMPTY:
                    MD5CheckedFileCount++;
                    break;

            }
        }

        /// <summary>
        /// 资源初始化结束
        /// </summary>
        public void OnResourceInited()
        {
            //资源解压完成后再写入版本号
            WriteResourceVersion();

            // The start UI may already be gone, so its ready signal is sent only when it still
            // exists.
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.GameStartReady();
            }
        }

        public void LuaGameStart()
        {
            LuaManager.Start();
            LuaManager.DoFile("Logic/Network");
            LuaManager.DoFile("Logic/GameManager"); //加载游戏
            // Setting initialize lets Update, LateUpdate and FixedUpdate start forwarding to the
            // Lua manager. This happens only after the two core scripts have loaded.
            initialize = true;

            // Lua returns a list of panel base names. Each non-blank one is trimmed, suffixed with
            // "Panel" and run from "View/". For example, " Main " loads "View/MainPanel".
            object[] panels = CallMethod("LuaScriptPanel");
            for (int i = 0; i < panels.Length; i++)
            {
                string panelName = panels[i].ToString().Trim();
                if (string.IsNullOrEmpty(panelName)) continue;
                panelName += "Panel";
                LuaManager.DoFile("View/" + panelName);
            }

            // Lua is told initialization is complete only after every panel script has been
            // loaded.
            CallMethod("OnInitOK", this.gameObject);  //初始化完成
        }

        /// <summary>
        /// 更新失败!!
        /// </summary>
        void OnUpdateFailed(string file)
        {
            // The file name is appended to the message. For a list-download failure it is empty,
            // so the message ends after the marker.
            string message = "更新失败!>" + file;
            facade.SendMessageCommand(NotiConst.UPDATE_MESSAGE, message);
            GameStartUI.Instance.ShowNetErrorDialog("更新失败");
        }

        void Update()
        {
            // Runs the base LuaBehaviour update before the Lua manager tick.
            base.Update();

            if (LuaManager != null && initialize)
            {
                LuaManager.Update();
            }

            // The second cleanup step is deferred to the Update after CleanNotification ran.
            if (mNeedCleanNotificationStep2)
            {
                mNeedCleanNotificationStep2 = false;
                CleanNotification_Step2();
            }

            // The back key on Android maps to Escape. The exit dialog is shown by the Java
            // activity, not by Unity.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                showEndGameDialog();
            }
        }

        void LateUpdate()
        {
            if (LuaManager != null && initialize)
            {
                LuaManager.LateUpate();
            }
        }

        void FixedUpdate()
        {
            if (LuaManager != null && initialize)
            {
                LuaManager.FixedUpdate();
            }
        }

        void OnDestroy()
        {
            // Lua gets its OnDestroy first, before the network and Lua managers are torn down and
            // every manager and the START_UP command are removed from the facade.
            CallMethod("OnDestroy");  //关闭
            Instance = null;
            if (NetManager != null)
            {
                NetManager.Unload();
            }

            if (LuaManager != null)
            {
                LuaManager.Destroy();
            }
            facade.RemoveManager(ManagerName.Lua);
            facade.RemoveManager(ManagerName.Panel);
            facade.RemoveManager(ManagerName.Music);
            facade.RemoveManager(ManagerName.Timer);
            facade.RemoveManager(ManagerName.Resource);
            facade.RemoveManager(ManagerName.Thread);
            facade.RemoveManager(ManagerName.Game);
            facade.RemoveCommand(NotiConst.START_UP);
        }

        /// <summary>
        /// Relays purchase results from outside code to Lua handlers of the same names.
        /// </summary>
        public void IAPSuccess(string receipt)
        {
            CallMethod("IAPSuccess", receipt);
        }

        public void IAPFailed()
        {
            CallMethod("IAPFailed");
        }

        /// <summary>
        /// lua onstart
        /// </summary>
        public void OnLuaStart()
        {
            if (GameStartUI.Instance != null)
            {
                // Removes the start screen once Lua reports it has started.
                GameStartUI.Instance.DestroySelf();
            }
        }
        /// <summary>
        /// 当应用程序暂停时调用。
        /// </summary>
        /// <param name="pauseStatus"></param>
        void OnApplicationPause(bool pauseStatus)
        {
            // Lua is told about every pause and resume. On resume, all notifications scheduled by
            // this class are cancelled.
            CallMethod("OnApplicationPause", pauseStatus);

            if (pauseStatus)
            {
            }
            else
            {
                CleanNotification();
            }
        }

        /// <summary>
        /// Last notification id handed out. Ids run from 1 to this count, which is how
        /// CleanNotification knows which ids to cancel.
        /// </summary>
        int mNotifyCount = 0;

        /// <summary>
        /// 通知消息
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="hour">第几小时，今天已过则为明天</param>
        /// <param name="isRepeatDay">是否进行每天重复通知</param>
        public void NotificationMessage(string message, int hour, bool isRepeatDay)
        {
            // Example: at 21:30 with hour 20, today's 20:00 has passed, so the notification moves
            // to 20:00 tomorrow. An hour outside 0–23 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            int nYear = System.DateTime.Now.Year;
            int nMonth = System.DateTime.Now.Month;
            int nDay = System.DateTime.Now.Day; //今天

            DateTime newDate = new DateTime(nYear, nMonth, nDay, hour, 0, 0); //要修改的时间部分
            if (newDate <= System.DateTime.Now) newDate = newDate.AddDays(1);

            NotificationMessage(message, newDate, isRepeatDay);
        }

        public void NotificationMessage(string message, int nextSeconds)
        {
            // Relative delay. Zero or negative seconds produce a time that is not in the future,
            // so the overload below drops it.
            DateTime newDate = DateTime.Now.AddSeconds(nextSeconds);

            NotificationMessage(message, newDate, false);
        }

        /// <summary>
        /// 通知消息
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="newDate">推送的时间</param>
        public void NotificationMessage(string message, DateTime newDate, bool isRepeatDay)
        {
            //筛掉过期时间
            if (newDate > System.DateTime.Now)
            {
                // Each scheduled notification gets a new sequential id, so they do not replace one
                // another until CleanNotification resets the count.
                mNotifyCount++;
                // Fractional seconds are truncated. For example, 90.7 s becomes a 90 s delay.
                long second = (long)(newDate - DateTime.Now).TotalSeconds;
                if (isRepeatDay)
                {
                    // Repeating notifications fire every 24 × 60 × 60 = 86400 seconds after the
                    // first one.
                    LocalNotification.SendRepeatingNotification(mNotifyCount, second, 24 * 60 * 60, "妖怪手帐", message, new Color32(0xff, 0x44, 0x44, 255), true, true, true, "");
                    return;
                }
                LocalNotification.SendNotification(mNotifyCount, second, "妖怪手帐", message, new Color32(0xff, 0x44, 0x44, 255), true, true, true, "", LocalNotification.NotificationExecuteMode.Inexact);
            }
        }

        /// <summary>
        /// 清理消息通知
        /// </summary>
        bool mNeedCleanNotificationStep2 = false;

        /// <summary>
        /// Cancels ids 1 through mNotifyCount, the same range that NotificationMessage assigned. It
        /// then resets the counter so new ids start at 1 again.
        /// </summary>
        void CleanNotification()
        {
            for (int i = 0; i < mNotifyCount; ++i)
            {
                LocalNotification.CancelNotification(i + 1);
            }

            mNotifyCount = 0;
            mNeedCleanNotificationStep2 = true;
        }

        void CleanNotification_Step2()
        {
        }

        /// <summary>
        /// 保存玩家数据本地
        /// </summary>
        public void Save(string luaSaveData)
        {
            // Lua's save string replaces the stored one wholesale and is persisted immediately
            // through LocalDataManager.
            LocalDataManager.Instance.gameData.luaSaveData = luaSaveData;
            LocalDataManager.Instance.Save();
        }

        public string GetLuaSaveData()
        {
            return LocalDataManager.Instance.gameData.luaSaveData;
        }

        /// <summary>
        /// Forwards Lua's account check to the start UI. When the UI is already gone, the result is
        /// only logged.
        /// </summary>
        public void OnLuaDataCheck(bool hasAccount, int platformType)
        {
            if (GameStartUI.Instance != null)
            {
                GameStartUI.Instance.OnLuaDataCheck(hasAccount, platformType);
            }
            else
            {
                Debug.Log("GameStartUI no exist!");
            }
        }

        public void LuaEnterGame(int platformType, string account, string accountToken, string accountExtraInfo)
        {
            CallMethod("EnterGame", platformType, account, accountToken, accountExtraInfo);
        }

        public void Bind3rdPlatform_CSharp(int platformType)
        {
            // Cancels any existing authorization before requesting user info, so the platform asks
            // the user to log in again. The int from Lua is mapped through
            // GetPlatformTypeFromSelfDefine.
            ShareManager.Instance.CancelAuthorize(ShareManager.GetPlatformTypeFromSelfDefine(platformType));
            ShareManager.Instance.GetUserInfo(ShareManager.GetPlatformTypeFromSelfDefine(platformType));
        }

        /// <summary>
        /// In the editors the screenshot folder is the project root, which is dataPath with
        /// "/Assets" removed. On devices it is persistentDataPath. Other platforms get an empty
        /// prefix, giving "/" plus the file name.
        /// </summary>
        public string GetFullCaptureFileName()
        {
            string capFileName = string.Empty;
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                    {
                        capFileName = Application.dataPath;
                        capFileName = capFileName.Replace("/Assets", null);
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        capFileName = Application.persistentDataPath;
                        break;
                    }
                case RuntimePlatform.WindowsEditor:
                    {
                        capFileName = Application.dataPath;
                        capFileName = capFileName.Replace("/Assets", null);
                        break;
                    }
                case RuntimePlatform.Android:
                    {
                        capFileName = Application.persistentDataPath;
                        break;
                    }
            }

            return capFileName + "/" + AppConst.CaptureFileName;
        }

        private ShareContent CreateShareContent(string title, string text, bool isLocalImage, string url)
        {
            if (isLocalImage)
            {
                string capFileName = GetFullCaptureFileName();
                return ShareManager.Instance.CreateShareContentWithLocalImage(title, text, capFileName);
            }
            else
            {
                return ShareManager.Instance.CreateShareContent(title, text, url);
            }
        }

        /// <summary>
        /// Converts the share result to the text Lua expects. Any value other than Success, Cancel
        /// or Fail becomes "None".
        /// </summary>
        private void ShareResultHandler(ShareSdkResult result)
        {
            string resultString = string.Empty;
            if (result == ShareSdkResult.Success)
            {
                resultString = "Success";
            }
            else if (result == ShareSdkResult.Cancel)
            {
                resultString = "Cancel";
            }
            else if (result == ShareSdkResult.Fail)
            {
                resultString = "Fail";
            }
            else
            {
                resultString = "None";
            }

            CallMethod("OnShareResult", resultString);
        }

        public void ShareContentWithLocalImage(string title, string text, bool isLocalImage, string url)
        {
            // Always captures a screenshot and shares it as a local image, whatever isLocalImage
            // and url hold.
            StartCoroutine(CoroutineShare(title, text, isLocalImage, url));
        }

        public void ShareContentWithOnlineImage(string title, string text, string url)
        {
            ShareContent content = CreateShareContent(title, text, false, url);
            ShareManager.Instance.DoShare(ShareResultHandler, content);
        }

        public void ShareGameToFriend(string title, string text, bool isLocalImage, string imageUrl, string shareUrl)
        {
            if (isLocalImage)
            {
                StartCoroutine(CoroutineShareGame(title, text, shareUrl));
            }
            else
            {
                ShareContent content = ShareManager.Instance.CreateShareGameContent(title, text, imageUrl, shareUrl);

                // Game shares are offered only for these three platforms.
                PlatformType[] platforms = new PlatformType[3]{ PlatformType.QQ, PlatformType.WeChat, PlatformType.WeChatMoments };

                ShareManager.Instance.DoShare(platforms, ShareResultHandler, content);
            }
        }

        private IEnumerator CoroutineShare(string title, string text, bool isLocalImage, string url)
        {
            yield return new WaitForSeconds(0.2f);

            // A bare file name is given, so Unity writes the screenshot relative to its default
            // location, which GetFullCaptureFileName mirrors.
            Application.CaptureScreenshot(AppConst.CaptureFileName);

            // The screenshot is written after the call returns. The one-second wait gives the file
            // time to exist before the share content reads it.
            yield return new WaitForSeconds(1f);

            ShareContent content = CreateShareContent(title, text, true, string.Empty);

            ShareManager.Instance.DoShare(ShareResultHandler, content);
        }

        private IEnumerator CoroutineShareGame(string title, string text, string shareUrl)
        {
            yield return new WaitForSeconds(0.2f);

            Application.CaptureScreenshot(AppConst.CaptureFileName);

            yield return new WaitForSeconds(1f);

            ShareContent content = ShareManager.Instance.CreateShareGameContentWithLocalImage(title, text, GetFullCaptureFileName(), shareUrl);

            PlatformType[] platforms = new PlatformType[3] { PlatformType.QQ, PlatformType.WeChat, PlatformType.WeChatMoments };

            ShareManager.Instance.DoShare(platforms, ShareResultHandler, content);
        }

        #region PlatformTypeHelper

        /// <summary>
        /// Returns UnityPlayer.currentActivity. The Java calls below need this object to exist, so
        /// they are meant for Android.
        /// </summary>
        public AndroidJavaObject GetJavaActivity()
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            AndroidJavaObject jo = player.GetStatic<AndroidJavaObject>("currentActivity");

            return jo;
        }

        private void showEndGameDialog()
        {
            AndroidJavaObject jo = GetJavaActivity();

            if (jo != null)
            {
                jo.Call("showEndGameDialog");
            }
        }

        /// <summary>
        /// Android asks the activity for its manifest version name. Other platforms return "1.0".
        /// </summary>
        public string GetManifestVersionName()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject jo = GetJavaActivity();

                string name = jo.Call<string>("getManifestVersionName");

                return name;
            }

            return "1.0";
        }

        /// <summary>
        /// Android asks the activity for its manifest version code. Other platforms return 0.
        /// </summary>
        public int GetManifestVersionCode()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject jo = GetJavaActivity();

                int code = jo.Call<int>("getManifestVersionCode");

                return code;
            }

            return 0;
        }

        /// <summary>
        /// Tracks whether OnLogReceived is subscribed. Adding the same handler twice would deliver
        /// each log to Lua twice.
        /// </summary>
        private bool isLogReceiveOn = false;

        public void SetLogReceive(bool isOn)
        {
            if (isOn)
            {
                if (!isLogReceiveOn)
                {
                    isLogReceiveOn = true;
                    Application.logMessageReceived += OnLogReceived;
                }
            }
            else
            {
                if (isLogReceiveOn)
                {
                    isLogReceiveOn = false;
                    Application.logMessageReceived -= OnLogReceived;
                }
            }
        }

        private void OnLogReceived(string logString, string stackTrace, LogType logType)
        {
            // Forwards each Unity log message, its stack trace and its type to Lua.
            CallMethod("OnLogReceived", logString, stackTrace, logType);
        }

        public string Refresh3rdPlatformLoginInfo(int platformID)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject jo = GetJavaActivity();

                // The activity returns the refreshed login info as a JSON string. Non-Android
                // platforms get an empty string.
                string jsonUserInfo = jo.Call<string>("refresh3rdPlatformLoginInfo", platformID);

                return jsonUserInfo;
            }

            return string.Empty;
        }

        private void OnForceUserLogout(string errorInfo)
        {
            CallMethod("OnForceUserLogout", errorInfo);
        }

        #endregion

        #region JavaCall

        /// <summary>
        /// Native entry points. Each takes the Android activity's raw pointer as its first
        /// argument.
        /// </summary>
        [DllImport("gangaOnlineUnityHelper", EntryPoint = "login")]
        static extern void login(System.IntPtr context, string customParams);

        [DllImport("gangaOnlineUnityHelper", EntryPoint = "logout")]
        static extern void logout(System.IntPtr context, string customParams);

        [DllImport("gangaOnlineUnityHelper", EntryPoint = "setLoginListener")]
        static extern void setLoginListener(System.IntPtr context, string gameObject, string listener);

        [DllImport("gangaOnlineUnityHelper", EntryPoint = "setRoleData")]
        static extern void setRoleData(System.IntPtr context, string roleId, string roleName, string roleLevel, string zoneId, string zoneName);

        [DllImport("gangaOnlineUnityHelper", EntryPoint = "setData")]
        private static extern void setData(System.IntPtr context, string key, string value);

        /// <summary>
        /// Marks a logout the player started from the in-game button. YijieLoginCallback uses it to
        /// tell that case apart from an external logout.
        /// </summary>
        private static bool isLogoutByButtonInGame = false;

        /// <summary>
        /// Channel user id of the last accepted login. Empty means no login has been accepted yet
        /// in this process.
        /// </summary>
        private static string lastLoginChannelUserId = string.Empty;

        private static Dictionary<string, int> platformType2YJPlatformType = null;

        /// <summary>
        /// Values of the "result" key in the login callback JSON.
        /// </summary>
        private const string LoginResult_Logout = "0";
        private const string LoginResult_Login_Success = "1";
        private const string LoginResult_Login_Failed = "2";

        public void UserLogout()
        {
            // The flag is set before the native logout, so the resulting "0" callback is treated
            // as expected and does not raise a forced logout.
            isLogoutByButtonInGame = true;
            YijieLogout();
        }

        public void UploadUserDataToThirdPlatform(string userId, string roleName, string roleTime, string balance, string eventName)
        {
            AndroidJavaObject jo = GetJavaActivity();

            Hashtable ht = new Hashtable();
            ht["roleId"] = userId;
            ht["roleName"] = roleName;
            // Level, zone, VIP and party fields are fixed values. Only the id, name, balance and
            // timestamps come from the caller.
            ht["roleLevel"] = "1";
            ht["zoneId"] = "1";
            ht["zoneName"] = "一区";
            ht["balance"] = balance;
            ht["vip"] = "1";
            ht["partyName"] = "无帮派";

            ht["roleCTime"] = roleTime;
            ht["roleLevelMTime"] = roleTime;

            string json = MiniJSON.jsonEncode(ht);

            setData(jo.GetRawObject(), eventName, json);

            // On "enterServer" the role is also registered, and the same JSON is sent again under
            // the "levelup" event.
            if (eventName == "enterServer")
            {
                setRoleData(jo.GetRawObject(), userId, roleName, "1", "1", "一区");
                setData(jo.GetRawObject(), "levelup", json);
            }
        }

        public void YijieLogin()
        {
            AndroidJavaObject jo = GetJavaActivity();
            // The native side is given a GameObject name and method name to call back. The
            // callback arrives only if this object is named "GameManager".
            setLoginListener(jo.GetRawObject(), "GameManager", "YijieLoginCallback");
            login(jo.GetRawObject(), string.Empty);
        }

        public void YijieLogout()
        {
            AndroidJavaObject jo = GetJavaActivity();
            setLoginListener(jo.GetRawObject(), "GameManager", "YijieLoginCallback");
            logout(jo.GetRawObject(), string.Empty);
        }

        /// <summary>
        /// Expects JSON with "result" and, on success, a "userinfo" object. Every path that does
        /// not return early ends in the forced logout at the bottom: bad JSON, missing fields,
        /// result "2", or a failed server check.
        /// </summary>
        public void YijieLoginCallback(string loginResult)
        {
            Hashtable ht = (Hashtable)MiniJSON.jsonDecode(loginResult);

            if (ht == null || ht.Count <= 0)
            {
                Debug.Log("YijieLoginCallback: result JSON error");
            }
            else
            {

                string result = Convert.ToString(ht["result"]);

                if (string.IsNullOrEmpty(result))
                {
                    Debug.Log("YijieLoginCallback: result JSON does not contain \"result\" key");
                }
                else
                {
                    if (result == LoginResult_Logout)
                    {
                        // A logout the player did not start from the in-game button is reported to
                        // Lua. In both cases the flag is reset for the next logout.
                        if (!isLogoutByButtonInGame)
                        {
                            OnForceUserLogout("用户登出账号");
                        }

                        isLogoutByButtonInGame = false;
                        return;
                    }
                    else if (result == LoginResult_Login_Success)
                    {

                        // The cast needs "userinfo" to decode as a JSON object.
                        Hashtable userInfoDict = (Hashtable)ht["userinfo"];

                        if (userInfoDict == null || userInfoDict.Count <= 0)
                        {
                            Debug.Log("YijieLoginCallback: result JSON does not contain \"userinfo\" key");
                        }
                        else
                        {
                            string channelId = Convert.ToString(userInfoDict["channelid"]);

                            string channelUserId = Convert.ToString(userInfoDict["channeluserid"]);

                            string token = Convert.ToString(userInfoDict["token"]);
                            string productCode = Convert.ToString(userInfoDict["productcode"]);

                            if (string.IsNullOrEmpty(channelId) || string.IsNullOrEmpty(channelUserId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(productCode))
                            {
                                Debug.Log("YijieLoginCallback: userinfo JSON format error");
                            }
                            else
                            {

                                // Performs a blocking HTTP check before the login is accepted.
                                bool isLoginValid = LoginCheck(productCode, channelId, channelUserId, token);

                                if (!isLoginValid)
                                {
                                    Debug.Log("YijieLoginCallback: login check failed");
                                }
                                else
                                {
                                    // A successful login for a different channel user than the
                                    // previous one forces a logout instead of entering the game.
                                    // The new id is still recorded, so the following login with it
                                    // proceeds.
                                    if (lastLoginChannelUserId != string.Empty && lastLoginChannelUserId != channelUserId)
                                    {
                                        OnForceUserLogout("用户切换账号");
                                    }
                                    else
                                    {
                                        // On the first accepted login in this process, Lua clears
                                        // its stored user data before entering.
                                        if (lastLoginChannelUserId == string.Empty)
                                        {
                                            CallMethod("ClearUserData");
                                        }

                                        // Platform type 13 is what Lua receives for logins made
                                        // through this path.
                                        int jcPlatformType = 13;
                                        LuaEnterGame(jcPlatformType, channelUserId, token, string.Empty);
                                    }

                                    lastLoginChannelUserId = channelUserId;
                                    return;
                                }

                            }

                        }

                    }
                    else if (result == LoginResult_Login_Failed)
                    {
                        // do nothing
                    }
                }

            }

            OnForceUserLogout("登录失败");
        }

        private bool LoginCheck(string productCode, string channelId, string channelUserId, string token)
        {
            StringBuilder urlBuilder = new StringBuilder();

            // Query order is app, sdk, uin, sess. The user id and token are percent-encoded with
            // ToUrlEncode, while productCode and channelId are appended unchanged.
            urlBuilder.Append(AppConst.LoginCheckUrl ?? "http://sync.1sdk.cn/login/check.html");
            urlBuilder.Append("?app=");
            urlBuilder.Append(productCode);
            urlBuilder.Append("&sdk=");
            urlBuilder.Append(channelId);
            urlBuilder.Append("&uin=");
            urlBuilder.Append(ToUrlEncode(channelUserId));
            urlBuilder.Append("&sess=");
            urlBuilder.Append(ToUrlEncode(token));

            string url = urlBuilder.ToString();

            // Logs the URL only up to "&sess=", so the session token is left out of the log.
            Debug.Log("LoginCheck url:" + url.Substring(0, url.IndexOf("&sess=")));

            if (url == null)
            {
                return false;
            }

            byte[] buffer;
            try
            {
                // DownloadData blocks the calling thread until the server answers. Only
                // WebException is caught, and it turns into a failed check.
                using (WebClient client = new WebClient())
                {
                    buffer = client.DownloadData(url);
                }
            }
            catch (WebException)
            {
                return false;
            }

            string result = Encoding.UTF8.GetString(buffer);

            Debug.Log("LoginCheck result:" + result);

            //0: 验证成功; 1: 验证失败。
            if (result == null || result != "0")
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Encodes the UTF-8 bytes. Bytes that map to an ASCII letter or digit are kept, and all
        /// others become '%' plus lowercase hex with no padding. Example: "a b" gives "a%20b", "é"
        /// gives "%c3%a9", and byte 10 gives "%a".
        /// </summary>
        public static string ToUrlEncode(string strCode)
        {
            StringBuilder sb = new StringBuilder();

            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(strCode);
            // The pattern is tested against one character per byte, so it decides each byte
            // separately.
            Regex regKey = new Regex("^[A-Za-z0-9]+$");

            for (int i = 0; i < byStr.Length; i++)
            {
                string strBy = Convert.ToChar(byStr[i]).ToString();
                if (regKey.IsMatch(strBy))
                {
                    sb.Append(strBy);
                }
                else
                {
                    sb.Append("%" + Convert.ToString(byStr[i], 16));
                }
            }
            return sb.ToString();
        }
    }
}
