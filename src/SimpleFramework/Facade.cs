using System;
using System.Collections.Generic;

namespace SimpleFramework
{
    /// <summary>
    /// Commands go through Controller; managers are kept by their ManagerName.
    /// </summary>
    public class Facade : Singleton<Facade>
    {
        private Dictionary<string, object> m_Managers = new Dictionary<string, object>();

        public void RegisterCommand(string commandName, Action<Message> command)
        {
            Controller.Instance.RegisterCommand(commandName, command);
        }

        public void RemoveCommand(string commandName)
        {
            Controller.Instance.RemoveCommand(commandName);
        }

        public void SendMessageCommand(string message, object body = null)
        {
            Controller.Instance.ExecuteCommand(new Message(message, body));
        }

        /// <summary>
        /// A manager added again under the same name replaces the old one.
        /// </summary>
        public void AddManager(string typeName, object obj)
        {
            m_Managers[typeName] = obj;
        }

        public T GetManager<T>(string typeName) where T : class
        {
            object manager;
            m_Managers.TryGetValue(typeName, out manager);
            return manager as T;
        }

        public void RemoveManager(string typeName)
        {
            m_Managers.Remove(typeName);
        }
    }
}
