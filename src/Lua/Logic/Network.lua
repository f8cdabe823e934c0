-- The socket side of the Lua logic: SocketCommand hands each message to Network.OnSocket.
Network = {}

function Network.OnSocket(protocol, buffer)
	print("Network.OnSocket", protocol, buffer:ReadString())
end
