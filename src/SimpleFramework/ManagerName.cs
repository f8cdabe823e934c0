/*
 * Holds nine constant strings, each the name of a manager. Because they are public const fields,
 * their values are compiled into any code that reads them.
 */
using System;

namespace SimpleFramework
{
    public class ManagerName
    {
        public const string Lua = "LuaScriptMgr";
        public const string Game = "GameManager";
        public const string Timer = "TimeManager";
        public const string Music = "MusicManager";
        public const string Panel = "PanelManager";
        public const string Network = "NetworkManager";
        public const string Resource = "ResourceManager";
        public const string Thread = "ThreadManager";
        public const string Object = "ObjectManager";
    }
}
