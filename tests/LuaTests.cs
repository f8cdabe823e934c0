/*
 * Checks the bridge between C# and Lua. It covers GameManager methods that call Lua functions, Lua
 * code that calls wrapped C# types through World.Lua, log forwarding, socket dispatch and the
 * Facade and Controller command registry. Lua functions print their name and arguments as
 * tab-separated lines, so most assertions search the captured log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleFramework;
using SimpleFramework.Manager;
using UnityEngine;
using Xunit;

public class LuaTests
{
    [Fact]
    public void GuestRegistersThenLogsInByItselfOnTheNextStart()
    {
        using (World w = new World())
        {
            w.StartToLua();
            // Guest start saves platform 0 with an empty user and token, which GetLuaSaveData
            // returns as "0||".
            World.Click("ButtonGuestStart");
            Assert.Contains("Info: 游客账号注册", w.Log);
            Assert.Contains("GameManager.EnterGame\t0\t\t\t", w.Log);
            Assert.Equal("0||", GameManager.Instance.GetLuaSaveData());
            World.Frames(1);
            Assert.True(GameStartUI.Instance == null);

            // MessageButton and a second Configure restart the game. The saved guest then signs in
            // with no click, giving a second EnterGame.
            World.Click("MessageButton");
            Program.Configure(w.Url, World.DataPath);
            w.UntilShows("Info: 游客登录");
            w.Until(() => GameStartUI.Instance == null);
            Assert.Equal(2, w.Log.Split("GameManager.EnterGame\t0").Length - 1);
        }
    }

    [Fact]
    public void CallMethodIsNullUntilLuaStartsThenGivesTheResults()
    {
        using (World w = new World())
        {
            // Without a resource version file the update query appears and Lua has not started.
            // IAPFailed therefore reaches nothing until the update is confirmed.
            w.Start();
            w.UntilShows("QueryBox SetActive True");
            GameManager.Instance.IAPFailed();
            Assert.DoesNotContain("GameManager.IAPFailed", w.Log);
            World.Click("QueryConfirmButton");
            w.UntilShows("OnForceUserLogout");
            GameManager.Instance.IAPFailed();
            Assert.Contains("GameManager.IAPFailed", w.Log);
            // An unknown Lua function gives null, while a function that returns nothing gives an
            // empty array. Lua integers come back as long.
            Assert.Null(Util.CallMethod("GameManager", "NoSuchFunction"));
            Assert.Empty(Util.CallMethod("GameManager", "LuaScriptPanel"));
            Assert.Equal(new object[] { 1L, "two" }, w.Lua("return 1, 'two'"));
        }
    }

    [Fact]
    public void ObjectManagerCreatesObjectsForLuaThroughItsWrap()
    {
        using (World w = new World())
        {
            w.StartToLua();
            ObjectManager manager = Facade.Instance.GetManager<ObjectManager>(ManagerName.Object);
            // CreateObject hands the new object to a Lua callback, and got keeps it so the chunk
            // can return it.
            object[] made = w.Lua("local m = ... local got SimpleFramework.Manager.ObjectManager.CreateObject(m, 'GUI', function(go) got = go end) return got", manager);
            Assert.Equal("GUI", ((GameObject)made[0]).name);
            Assert.Same(made[0], GameObject.Find("GUI"));
            Assert.Equal(new object[] { true }, w.Lua("local m = ... return SimpleFramework.Manager.ObjectManager.__eq(m, m)", manager));
            Assert.Contains("does not have a constructor function", Assert.ThrowsAny<Exception>(() => w.Lua("SimpleFramework.Manager.ObjectManager.New()")).Message);
            Assert.Contains("wrong number of arguments: 2 given, 3 expected", Assert.ThrowsAny<Exception>(() => w.Lua("SimpleFramework.Manager.ObjectManager.CreateObject(..., 'GUI')", manager)).Message);
            Assert.Contains("SimpleFramework.Manager.ObjectManager expected as self", Assert.ThrowsAny<Exception>(() => w.Lua("SimpleFramework.Manager.ObjectManager.CreateObject({}, 'GUI', print)")).Message);
        }
    }

    [Fact]
    public void InitGuiMakesOneGuiHoweverOftenItIsCalled()
    {
        using (World w = new World())
        {
            w.StartToLua();
            GameManager.Instance.InitGui();
            GameManager.Instance.InitGui();
            // Two more calls after start still leave exactly one object named GUI.
            Assert.Single(Engine.objects, o => o.name == "GUI");
        }
    }

    [Fact]
    public void SetLogReceiveForwardsTheLogToLuaUntilTurnedOff()
    {
        using (World w = new World())
        {
            w.StartToLua();
            GameManager.Instance.SetLogReceive(true);
            // Enabling twice must not subscribe twice: "first" reaches Lua once, and nothing
            // logged after disabling does.
            GameManager.Instance.SetLogReceive(true);
            Debug.Log("first");
            GameManager.Instance.SetLogReceive(false);
            Debug.Log("second");
            Assert.Single(w.Log.Split("GameManager.OnLogReceived\tfirst\tLog").Skip(1));
            Assert.DoesNotContain("OnLogReceived\tsecond", w.Log);
        }
    }

    [Fact]
    public void SocketMessageReachesLuaNetworkOnSocket()
    {
        using (World w = new World())
        {
            w.StartToLua();
            // The bytes 0 and 6 precede the six UTF-8 bytes of the text. Lua's Network.OnSocket
            // then gets key 101 and the decoded text.
            byte[] body = new byte[] { 0, 6 }.Concat(Encoding.UTF8.GetBytes("你好")).ToArray();
            Facade.Instance.SendMessageCommand(NotiConst.DISPATCH_MESSAGE, new KeyValuePair<int, ByteBuffer>(101, new ByteBuffer(body)));
            Assert.Contains("Network.OnSocket\t101\t你好", w.Log);
        }
    }

    [Fact]
    public void ControllerRunsAHandlerRegisteredTwiceOnceAndRemoveStopsIt()
    {
        int runs = 0;
        Action<Message> handler = m => runs++;
        Facade.Instance.RegisterCommand("TestCommand", handler);
        Facade.Instance.RegisterCommand("TestCommand", handler);
        // Registering the same handler twice through Facade still runs it once per message. After
        // RemoveCommand nothing runs, so runs stays 1.
        Facade.Instance.SendMessageCommand("TestCommand");
        Facade.Instance.RemoveCommand("TestCommand");
        Facade.Instance.SendMessageCommand("TestCommand");
        Assert.Equal(1, runs);
        Controller.Instance.RegisterCommand("TestCommand", handler);
        Controller.Instance.RemoveCommand("TestCommand", handler);
        Controller.Instance.ExecuteCommand(new Message("TestCommand"));
        Assert.Equal(1, runs);
        Action<Message> once = null;
        once = m => { runs++; Controller.Instance.RemoveCommand("TestCommand", once); };
        Controller.Instance.RegisterCommand("TestCommand", once);
        Controller.Instance.RegisterCommand("TestCommand", handler);
        // once removes itself while running. runs goes from 1 to 3 on the first execute (once and
        // handler) and to 4 on the second (handler only), so removal during dispatch does not skip
        // the other handler.
        Controller.Instance.ExecuteCommand(new Message("TestCommand"));
        Controller.Instance.ExecuteCommand(new Message("TestCommand"));
        Assert.Equal(4, runs);
        // Facade and Controller are shared singletons outside any World, so TestCommand is removed
        // before the test ends.
        Facade.Instance.RemoveCommand("TestCommand");
    }
}
