/*
 * Unpacks a socket message whose body is an int and ByteBuffer pair and passes both to OnSocket on
 * Network through Util.CallMethod; a null body is ignored.
 */
using SimpleFramework;
using SimpleFramework.Manager;
using System.Collections.Generic;

/// <summary>
/// sokect request message
/// </summary>
public class SocketCommand
{
    public static void Execute(Message message)
    {
        object data = message.Body;
        if (data == null) { return; }

        KeyValuePair<int, ByteBuffer> buffer = (KeyValuePair<int, ByteBuffer>)data;
        Util.CallMethod("Network", "OnSocket", buffer.Key, buffer.Value);
    }
}
