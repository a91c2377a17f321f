/*
 * Wraps a byte array so it can travel as XML text. Serialize writes the object with XmlSerializer,
 * which encodes the bytes as base64, and Deserialize reads such text back into a new HWTurnData.
 */
using System.IO;
using System.Xml.Serialization;

[System.Serializable]
public class HWTurnData
{
    public byte[] bytes;

    public string Serialize()
    {
        XmlSerializer xmlSerializer = new XmlSerializer(GetType());
        using (StringWriter stringWriter = new StringWriter())
        {
            xmlSerializer.Serialize(stringWriter, this);
            return stringWriter.ToString();
        }
    }

    public static HWTurnData Deserialize(string data)
    {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(HWTurnData));
        using (TextReader reader = new StringReader(data))
        {
            return (HWTurnData)xmlSerializer.Deserialize(reader);
        }
    }
}
