/*
 * Converts CameraSettings, single or array, to JSON and back through
 * Config.Instance.JsonConverter, returning null for null input instead of calling the converter.
 */
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Extensions
{
    internal static class CameraSettingsExtension
    {
        public static string ToJson(this CameraSettings settings)
        {
            if (settings == null) return null;

            return Config.Instance.JsonConverter.From(settings);
        }

        public static string ToJson(this CameraSettings[] settings)
        {
            if (settings == null) return null;

            return Config.Instance.JsonConverter.From(settings);
        }

        /// <summary>
        /// An empty string is treated like null, so a missing camera string gives null settings
        /// rather than a parse attempt; being an extension on string, it applies to any string.
        /// </summary>
        public static CameraSettings FromJson(this string settings)
        {
            if (string.IsNullOrEmpty(settings)) return null;

            return Config.Instance.JsonConverter.To<CameraSettings>(settings);
        }
    }
}
