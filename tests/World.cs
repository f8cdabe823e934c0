/*
 * Each test builds one World in a using block. The constructor resets static state shared between
 * tests: it destroys all engine objects and clears the sign-in variables, a private GameManager
 * field, Billing.paid and pending notifications. It then empties the data folder, serves a fresh
 * copy of www on a free loopback port and captures console output. Until advances frames while
 * polling, and Dispose releases the capture, the server and the copy. Because this state is
 * static, the assembly attribute runs tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using SimpleFramework;
using SimpleFramework.Manager;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test's world: a fresh copy of the stand-in server's www/ served on loopback, the data folder
/// emptied, the game started the way the host starts it, and all it prints captured.
/// </summary>
public sealed class World : IDisposable
{
    /// <summary>
    /// Every World in the process uses this path, so the constructor deletes and recreates it.
    /// </summary>
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    public readonly string Www = Path.Combine(Path.GetTempPath(), "game-www-" + Guid.NewGuid().ToString("N"));
    public readonly string Url;
    readonly HttpListener server;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    public World()
    {
        Clear();
        foreach (string name in new[] { "SHARE_USER_ID", "SHARE_TOKEN", "CHANNEL_USER_ID", "CHANNEL_TOKEN" }) Env(name, null);
        // The last channel user id is a static field that outlives a test. Resetting it keeps one
        // test's sign-in from counting as a repeat or a switch in the next.
        typeof(GameManager).GetField("lastLoginChannelUserId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        Billing.paid = false;
        LocalNotification.pending.Clear();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
        CopyDirectory(Path.Combine(AppContext.BaseDirectory, "www"), Www);
        // Binding to port 0 lets the system pick a free port. The probe is stopped so the web
        // server can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = WebServer.Start(port, Www);
        Url = "http://127.0.0.1:" + port + "/";
        Console.SetOut(output);
    }

    /// <summary>Sets a variable for both the managed stand-ins and the native SDK stand-in.</summary>
    public static void Env(string name, string value)
    {
        Environment.SetEnvironmentVariable(name, value);
        if (value == null) unsetenv(name); else setenv(name, value, 1);
    }

    public void Start() { Program.Configure(Url, DataPath); }

    /// <summary>Starts with the resources up to date, then runs until Lua has started.</summary>
    public void StartToLua()
    {
        // Version 2 matches the served resources, so no update is asked. Three frames after the
        // loading message let Lua finish starting.
        Directory.CreateDirectory(Util.DataPath);
        File.WriteAllText(Util.DataPath + "ResourceVersion.txt", "2");
        Start();
        UntilShows("加载游戏资源");
        Frames(3);
    }

    public static LuaInterface.LuaScriptMgr LuaScriptMgr() { return LuaInterface.LuaScriptMgr.Instance; }

    /// <summary>
    /// Locks the console writer so the captured text is not read mid-write.
    /// </summary>
    public string Log { get { lock (Console.Out) return output.ToString(); } }

    public bool Shows(string text) { return Log.Contains(text); }

    public void Until(Func<bool> done, double seconds = 10)
    {
        // Each failed check advances one frame and sleeps 1 ms so background threads run. Past the
        // deadline it fails with the whole log.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out; log:\n" + Log);
            Frames(1);
            Thread.Sleep(1);
        }
    }

    public void UntilShows(string text) { Until(() => Shows(text)); }

    public static void Frames(int count)
    {
        // Each frame advances 1/60 s, so 60 frames make one simulated second.
        for (int i = 0; i < count; i++) Engine.Frame(1f / 60);
    }

    public static void Click(string name) { Program.Run("click " + name); }

    public static GameObject Find(string name) { return Engine.objects.First(o => o.name == name); }

    /// <summary>Runs Lua code as a function of the given arguments; its results.</summary>
    public object[] Lua(string code, params object[] args)
    {
        string file = Path.Combine(Www, "chunk");
        // Wrapping the code in a vararg function lets ... receive args. Each call rewrites
        // chunk.lua in Www and redefines TestChunk.
        File.WriteAllText(file + ".lua", "function TestChunk(...)\n" + code + "\nend");
        LuaScriptMgr().DoFile(file);
        return LuaScriptMgr().CallLuaFunction("TestChunk", args);
    }

    public void Dispose()
    {
        // The console is restored first, so output from the teardown that follows is no longer
        // captured.
        Console.SetOut(console);
        server.Stop();
        Clear();
        Directory.Delete(Www, true);
    }

    static void Clear()
    {
        // Iterates over a copy since the collection may change as objects are destroyed. The frame
        // afterwards lets the destruction take effect.
        foreach (GameObject go in Engine.objects.ToArray()) UnityEngine.Object.Destroy(go);
        Frames(1);
    }

    static void CopyDirectory(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
