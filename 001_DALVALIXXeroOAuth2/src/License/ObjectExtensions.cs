/*
 * Converts objects to and from strings with the data-contract XML and JSON serializers, going
 * through a UTF-8 memory stream without a byte order mark; JSON dates use the round-trip "o"
 * format.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DALVALIX.Xero.OAuth2.License;

internal static class ObjectExtensions
{
    private static readonly DataContractJsonSerializerSettings JsonSettings =
        new() { DateTimeFormat = new DateTimeFormat("o") };

    public static string SerializeXml(this object obj)
    {
        var dcs = new DataContractSerializer(obj.GetType());
        return Serialize(obj, dcs);
    }

    public static string SerializeJson(this object obj)
    {
        var dcs = new DataContractJsonSerializer(obj.GetType(), JsonSettings);
        return Serialize(obj, dcs);
    }

    private static string Serialize(object obj, XmlObjectSerializer serializer)
    {
        var encoding = new UTF8Encoding(false);
        using var ms = new MemoryStream();
        using var reader = new StreamReader(ms, encoding);
        serializer.WriteObject(ms, obj);
        // Rewinds so the reader starts at the serialized bytes rather than at the end of the
        // stream.
        ms.Position = 0;
        return reader.ReadToEnd();
    }

    public static T DeserializeJson<T>(this string json)
    {
        return Deserialize<T>(json, new DataContractJsonSerializer(typeof(T), JsonSettings));
    }

    private static T Deserialize<T>(string json, XmlObjectSerializer deserializer)
    {
        var encoding = new UTF8Encoding(false);
        using var ms = new MemoryStream();
        using var sw = new StreamWriter(ms, encoding);
        sw.Write(json);
        // Pushes buffered characters into the stream before rewinding; without this the serializer
        // would see incomplete or empty input.
        sw.Flush();
        ms.Position = 0;
        return (T)deserializer.ReadObject(ms)!;
    }

    /// <summary>
    /// Shares the JSON path's stream handling; only the serializer differs.
    /// </summary>
    public static T DeserializeXml<T>(this string xml)
    {
        return Deserialize<T>(xml, new DataContractSerializer(typeof(T)));
    }
}
