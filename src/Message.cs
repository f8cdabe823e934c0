/*
 * Carries a named notification with an optional body and type string. The name is fixed at
 * construction, while body and type can be reassigned. ToString prints all three, writing null for
 * a missing body or type.
 */
using System;

/**
* 消息对象类
**/
public class Message
{
	private string m_name;
	private string m_type;
	private object m_body;


    /// <summary>
    /// Shorter constructors pass null for the body and type they omit.
    /// </summary>
    public Message(string name)
        : this(name, null, null)
    {
    }

    public Message(string name, object body): this(name, body, null)
    {
       
    }
    public Message(string name, object body, string type)
    {
        m_name = name;
        m_body = body;
        m_type = type;
    }

    public override string ToString()
	{
		string msg = "Notification Name: " + Name;
		msg += "\nBody:" + ((Body == null ) ? "null" : Body.ToString());
		msg += "\nType:" + ((Type == null ) ? "null" : Type);
		return msg;
	}

    public virtual string Name
	{
		get { return m_name;}
	}
	
	public virtual object Body
	{
		set { m_body = value; }
		get { return m_body; }
	}
	
	public virtual string Type {
		set { m_type = value; }
		get { return m_type;}
	}
}
