/*
 * Keeps a singleton map from command names to handler lists and dispatches messages to them. Init
 * must run before any register, remove or execute call, because it creates the map.
 * RegisterCommand adds a handler at most once per name. One RemoveCommand overload drops a whole
 * name and the other drops a single handler. ExecuteCommand calls the handlers listed under the
 * message's name in the order they were registered, skipping null entries.
 */
using System;
using System.Collections.Generic;

/**
 *  命令和控制类
 **/
public class Controller : Singleton<Controller>
{
	private Dictionary<string, List<Action<Message>>> m_commandMap;
	
    public Controller()
    {

    }

    /**
	 * 重写父类的初始化方法
	 **/
	public override void Init()
	{
		base.Init ();
		m_commandMap = new Dictionary<string,List<Action<Message>>>();
	}
	
	/**
	 * 注册命令和事件关联处理器
	 * messageName 注册的命令名
	 * handleEvent 命令对应的事件处理器
	 **/
	public virtual void RegisterCommand(string messageName, Action<Message> handleEvent)
	{
		List<Action<Message>> handList = null;
		if(m_commandMap.ContainsKey(messageName))
		{
			handList = m_commandMap[messageName];
		}
		else
		{
			handList = new List<Action<Message>>();
			m_commandMap.Add(messageName, handList);
		}
		// A handler already listed under this name is not added again, so it runs once per
		// dispatch.
		if(!handList.Contains(handleEvent))
		{
			handList.Add(handleEvent);
		}
	}
	
	/**
	 * 移除命令
	 * messageName 命令名
	 **/
	public virtual void RemoveCommand(string messageName)
	{
		if(m_commandMap.ContainsKey(messageName))
		{
			m_commandMap.Remove(messageName);
		}
	}
	
	/**
	 * 移除从命令关联的事件处理器
	 * messageName 命令名
	 **/
	public void RemoveCommand(string messageName, Action<Message> handleEvent)
	{
		if(m_commandMap.ContainsKey(messageName))
		{
			List<Action<Message>> handList = m_commandMap[messageName];
			if(handList.Contains(handleEvent))
			{
				handList.Remove(handleEvent);
				// An emptied list is removed so that the map holds only names that still have
				// handlers.
				if(handList.Count == 0)
				{
					m_commandMap.Remove(messageName);
				}
			}
		}
	}

    
	
	/**
	 * 执行命令
	 * message 消息对象
	 **/
	public virtual void ExecuteCommand(Message message)
	{
		if(m_commandMap.ContainsKey(message.Name))
		{
			List<Action<Message>> handList = m_commandMap[message.Name];
			// A copy is walked, so a handler may add or remove handlers for this name during dispatch.
			foreach(Action<Message> handEvent in handList.ToArray())
			{
				if(handEvent != null)
					handEvent.Invoke(message);
			}
		}
    }
}
