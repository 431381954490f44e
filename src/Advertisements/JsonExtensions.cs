/*
 * Strict accessors for JSON fields. Each one first checks that the key exists and throws
 * ArgumentException when it is missing; the string and JSON getters also throw when the value has
 * the wrong type.
 */
namespace UnityEngine.Advertisements {
    using System;
    using UnityEngine.Cloud;

    internal static class JsonExtensions {
        public static int GetInt(this JSON json, string key) {
            json.CheckExists(key);
            return json.ToInt(key);
        }

        public static float GetFloat(this JSON json, string key) {
            json.CheckExists(key);
            return json.ToFloat(key);
        }

        public static string GetString(this JSON json, string key) {
            json.CheckExists(key);
            object value;
            json.TryGetValue(key, out value);
            // The as cast gives null for a non-string value, and for a stored null, and both are
            // reported as a type error.
            string stringOut = value as string;
            if (stringOut == null) { throw new ArgumentException("field " + key + " was not a string"); }
            return stringOut;
        }

        public static JSON GetJSON(this JSON json, string key) {
            json.CheckExists(key);
            object value;
            json.TryGetValue(key, out value);
            JSON jsonOut = value as JSON;
            if (jsonOut == null) { throw new ArgumentException("field " + key + " did not contain json"); }
            return jsonOut;
        }

        public static TEnum GetEnum<TEnum>(this JSON json, string key) where TEnum : struct {
            json.CheckExists(key);
            string stringValue = json.ToString(key);
            // Parsing ignores case, and a value that matches no enum member makes Enum.Parse throw
            // ArgumentException.
            return (TEnum) Enum.Parse(typeof(TEnum), stringValue, true);
        }

        public static void CheckExists(this JSON json, string key) {
            if (!json.ContainsKey(key)) { throw new ArgumentException("key: " + key + " not found"); }
        }
    }
}
