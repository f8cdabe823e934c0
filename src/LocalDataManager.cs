/*
 * Persists one GameData record as XML under the application's persistent data path.
 * InitLocalDataManagerAndLoad must run first: it builds a fresh record stamped with the device
 * identifier and then calls Load. Load replaces that record with the file's contents when the keys
 * match, or writes the fresh record when no file exists yet.
 */
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("游戏信息")]
public class GameData
{
    [XmlElement("机器码")]
    public string key;

    [XmlElement("Lua数据")]
    public string luaSaveData;

    public GameData()
    {
        luaSaveData = string.Empty;
    }
}

public class LocalDataManager : Singleton<LocalDataManager>
{
    private string dataFileName = Application.persistentDataPath + "/" + "localSetting.dat";
    private XmlSaver xs = new XmlSaver();
    public GameData gameData;

    public bool hasLocalData()
    {
       return gameData.luaSaveData!=null && gameData.luaSaveData != string.Empty;
    }

    public void InitLocalDataManagerAndLoad()
    {
        gameData=new GameData();
        gameData.key = SystemInfo.deviceUniqueIdentifier;
        Load();
    }

    public void Save()
    {
        string strData = xs.SerializeObject(gameData, typeof(GameData));
        xs.CreateXML(dataFileName, strData);
    }

    public void Load()
    {
        if (xs.hasFile(dataFileName))
        {
            string strData = xs.LoadXML(dataFileName);
            object objData = xs.DeserializeObject(strData, typeof(GameData));
            GameData loadData = new GameData();
            if (objData != null)
            {
                loadData = objData as GameData;
            }
			
			// A file whose stored key differs from this device's identifier is ignored, leaving
			// the fresh record in place.
			if(loadData.key == gameData.key)
			{
				gameData = loadData;
			}
        }
        else if(gameData != null)
        {
            Save();
        }
    }
}
