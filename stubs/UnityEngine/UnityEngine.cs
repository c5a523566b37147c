// Stand-in for the Unity engine: only the members the SDK calls, so that it builds and runs
// outside the engine. JsonUtility hands on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Public fields are matched by name, and keys that are absent keep their defaults.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Enums are written as plain integers.
        /// </summary>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string dataPath
        {
            get
            {
                return AppContext.BaseDirectory;
            }
        }
    }
}
