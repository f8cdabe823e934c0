using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

/// <summary>
/// Objects to XML text and back, and the files that hold it.
/// </summary>
public class XmlSaver
{
    public string SerializeObject(object pObject, Type ty)
    {
        StringWriter writer = new StringWriter();
        new XmlSerializer(ty).Serialize(writer, pObject);
        return writer.ToString();
    }

    /// <summary>
    /// Null when the text does not hold a ty.
    /// </summary>
    public object DeserializeObject(string pXmlizedString, Type ty)
    {
        try
        {
            return new XmlSerializer(ty).Deserialize(new StringReader(pXmlizedString));
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The text declares UTF-16, as a StringWriter makes it, so the file is written in UTF-16.
    /// </summary>
    public void CreateXML(string fileName, string thisData)
    {
        File.WriteAllText(fileName, thisData, Encoding.Unicode);
    }

    public string LoadXML(string fileName)
    {
        return File.ReadAllText(fileName);
    }

    public bool hasFile(string fileName)
    {
        return File.Exists(fileName);
    }
}
