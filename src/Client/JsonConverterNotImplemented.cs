/*
 * Supplies the IJsonConverter that Config.JsonConverter returns when none is assigned. Both
 * conversions throw NotImplementedException, so any serialization fails until a real converter is
 * set. There is one shared instance, built in the static constructor.
 */
using System;

namespace Ralvitra.Client
{
    internal class JsonConverterNotImplemented : IJsonConverter
    {
        public static JsonConverterNotImplemented Instance { get; private set; }

        static JsonConverterNotImplemented()
        {
            Instance = new JsonConverterNotImplemented();
        }

        private JsonConverterNotImplemented()
        {

        }

        public string From<T>(T obj)
        {
            throw new NotImplementedException();
        }

        public T To<T>(string json)
        {
            throw new NotImplementedException();
        }
    }
}
