/*
 * JSON seam: From serializes an object to text, To parses text into T; CameraSettingsExtension
 * uses it through Config.Instance.JsonConverter.
 */
namespace Ralvitra.Client
{
    public interface IJsonConverter
    {
        string From<T>(T obj);
        T To<T>(string json);
    }
}
