// The host: does Unity's part for the game. It sets the data folder and the server's address, builds
// GameScene, runs frames at the target frame rate and reads commands from standard input:
// click NAME, key NAME, pause, resume, quit.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleFramework;

public static class Program
{
    public static void Main(string[] args)
    {
        Configure(args.Length > 0 ? args[0] : "http://127.0.0.1:8080", args.Length > 1 ? args[1] : "data");
        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        Thread reader = new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Enqueue(line); });
        reader.IsBackground = true;
        reader.Start();
        while (true)
        {
            string command;
            while (commands.TryDequeue(out command))
            {
                if (!Run(command)) return;
            }
            Engine.Frame(1f / Application.targetFrameRate);
            Thread.Sleep(1000 / Application.targetFrameRate);
        }
    }

    /// <summary>Points the game at the server and the data folder, and loads GameScene.</summary>
    public static void Configure(string server, string dataFolder)
    {
        server = server.TrimEnd('/');
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(Application.persistentDataPath);
        AppConst.ServerListUrl = server + "/serverlist.xml?v=";
        AppConst.LoginCheckUrl = server + "/login/check.html";
        SceneManager.Register("GameScene", BuildGameScene);
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>The start object, then GameStartUI with an object for each of its widgets.</summary>
    public static void BuildGameScene()
    {
        new GameObject("Main").AddComponent<Main>();
        GameStartUI ui = new GameObject("GameStartUI").AddComponent<GameStartUI>();
        foreach (FieldInfo field in typeof(GameStartUI).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            GameObject go = new GameObject(field.Name);
            field.SetValue(ui, field.FieldType == typeof(GameObject) ? go : go.AddComponent(field.FieldType));
        }
        ui.ButtonWechart.AddComponent<UISprite>();
        ui.ButtonWechart.AddComponent<BoxCollider>();
        foreach (GameObject panel in new[] { ui.GameStartButtons, ui.Select3rdPlatformPanel, ui.QueryBox, ui.MessageBox })
        {
            panel.SetActive(false);
        }
    }

    /// <summary>Carries out one command; false for quit.</summary>
    public static bool Run(string command)
    {
        string[] words = command.Trim().Split(' ', 2);
        string target = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "click":
                GameObject go = GameObject.Find(target);
                UIEventListener listener = go == null ? null : go.GetComponent<UIEventListener>();
                if (listener != null && listener.onClick != null) listener.onClick(go);
                else Console.WriteLine("nothing to click: " + target);
                break;
            case "key":
                KeyCode key;
                if (Enum.TryParse(target, out key)) Engine.PressKey(key);
                else Console.WriteLine("no such key: " + target);
                break;
            case "pause":
            case "resume":
                Engine.ApplicationPause(words[0] == "pause");
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: click NAME, key NAME, pause, resume, quit");
                break;
        }
        return true;
    }
}
