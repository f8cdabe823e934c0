-- The game's Lua logic in its plainest form: what the C# GameManager calls, doing the least that
-- lets the start go on. The saved account is "platform|account|token".
luanet.load_assembly("Game")
local CSGameManager = luanet.import_type("SimpleFramework.Manager.GameManager")

GameManager = {}

local function manager()
	return CSGameManager.Instance
end

function GameManager.LuaScriptPanel()
end

function GameManager.OnInitOK(go)
	local data = manager():GetLuaSaveData() or ""
	local platform = tonumber(string.match(data, "^(%d+)|")) or 0
	-- A channel account (13) signs in through the channel SDK on every start, as if none were saved.
	manager():OnLuaDataCheck(data ~= "" and platform ~= 13, platform)
end

function GameManager.EnterGame(platform, account, token, extra)
	print("GameManager.EnterGame", platform, account, token, extra)
	manager():Save(platform .. "|" .. account .. "|" .. token)
	manager():OnLuaStart()
end

function GameManager.ClearUserData()
	print("GameManager.ClearUserData")
	manager():Save("")
end

function GameManager.OnForceUserLogout(errorInfo)
	print("GameManager.OnForceUserLogout", errorInfo)
	manager():Save("")
end

function GameManager.OnShareResult(result)
	print("GameManager.OnShareResult", result)
end

function GameManager.OnLogReceived(logString, stackTrace, logType)
	print("GameManager.OnLogReceived", logString, logType)
end

function GameManager.IAPSuccess(receipt)
	print("GameManager.IAPSuccess", receipt)
end

function GameManager.IAPFailed()
	print("GameManager.IAPFailed")
end

function GameManager.OnApplicationPause(pauseStatus)
	print("GameManager.OnApplicationPause", pauseStatus)
end

function GameManager.OnDestroy()
	print("GameManager.OnDestroy")
end
