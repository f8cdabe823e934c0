using UnityEngine;
using LuaInterface;
using SimpleFramework.Manager;

namespace SimpleFramework
{
    /// <summary>
    /// The scene's start: registers the commands and sends START_UP, which makes the "GameManager"
    /// object with its managers. GameManager.OnDestroy removes START_UP, so a reloaded scene starts afresh.
    /// </summary>
    public class Main : MonoBehaviour
    {
        void Awake()
        {
            Facade facade = Facade.Instance;
            facade.RegisterCommand(NotiConst.START_UP, StartUp);
            facade.RegisterCommand(NotiConst.DISPATCH_MESSAGE, SocketCommand.Execute);
            facade.RegisterCommand(NotiConst.UPDATE_MESSAGE, OnUpdateMessage);
            facade.SendMessageCommand(NotiConst.START_UP);
        }

        static void StartUp(Message message)
        {
            Facade facade = Facade.Instance;
            GameObject manager = new GameObject(ManagerName.Game);
            facade.AddManager(ManagerName.Lua, new LuaScriptMgr());
            facade.AddManager(ManagerName.Music, manager.AddComponent<MusicManager>());
            facade.AddManager(ManagerName.Resource, manager.AddComponent<ResourceManager>());
            facade.AddManager(ManagerName.Thread, manager.AddComponent<ThreadManager>());
            facade.AddManager(ManagerName.Network, manager.AddComponent<NetworkManager>());
            facade.AddManager(ManagerName.Object, manager.AddComponent<ObjectManager>());
            manager.AddComponent<AppStore>();
            facade.AddManager(ManagerName.Game, manager.AddComponent<GameManager>());
        }

        static void OnUpdateMessage(Message message)
        {
            Debug.Log(message.Body);
        }
    }
}
