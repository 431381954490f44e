/*
 * Converts between JSON text and a tree of plain objects on top of System.Text.Json. From parses
 * the text, and Read copies each element into a JSON, object[], string, double, bool or null;
 * serialized writes the same shapes back out through Write and a Utf8JsonWriter. Every number is
 * read as a double, so callers use ToInt and ToFloat to get other numeric types and ToArray to get
 * a typed array.
 */
namespace UnityEngine.Cloud {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.Encodings.Web;
    using System.Text.Json;

    /// <summary>
    /// A JSON object: field names to values. A value read from text is a string, a double, a bool,
    /// null, a JSON for a nested object or an object[] for an array.
    /// </summary>
    internal class JSON {
        private static readonly JsonWriterOptions s_WriterOptions =
            new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public JSON() {
            fields = new Dictionary<string, object>();
        }

        public Dictionary<string, object> fields { get; private set; }

        public object this[string key] {
            // Writing an existing key replaces its value; there is no getter, so reads go through
            // fields or the To methods.
            set { fields[key] = value; }
        }

        /// <summary>
        /// Throws when the text is not a JSON object.
        /// </summary>
        public static JSON From(string text) {
            // Read copies every value out, so nothing refers to the document once it is disposed.
            // The text null reads as null, which the cast lets through, so From returns null; a
            // top-level array, string, number or bool makes the cast throw.
            using (var document = JsonDocument.Parse(text)) {
                return (JSON) Read(document.RootElement);
            }
        }

        public bool ContainsKey(string key) {
            return fields.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value) {
            return fields.TryGetValue(key, out value);
        }

        public JSON ToJSON(string key) {
            // A missing key throws KeyNotFoundException, and a value that is not an object throws
            // InvalidCastException.
            return (JSON) fields[key];
        }

        public T[] ToArray<T>(string key) {
            // Cast only unboxes and does not convert: ToArray<string> works on ["a", "b"], but
            // ToArray<int> on [1, 2] throws, because the items are boxed doubles.
            return ((IEnumerable) fields[key]).Cast<T>().ToArray();
        }

        public int ToInt(string key) {
            // A double is rounded half to even, so 2.5 gives 2 and 3.5 gives 4; a null value gives
            // 0.
            return Convert.ToInt32(fields[key], CultureInfo.InvariantCulture);
        }

        public float ToFloat(string key) {
            return Convert.ToSingle(fields[key], CultureInfo.InvariantCulture);
        }

        public string ToString(string key) {
            // A null value gives an empty string, the double 3 gives "3" and true gives "True".
            return Convert.ToString(fields[key], CultureInfo.InvariantCulture);
        }

        public string serialized {
            get {
                using (var stream = new MemoryStream()) {
                    using (var writer = new Utf8JsonWriter(stream, s_WriterOptions)) {
                        Write(writer, this);
                    }
                    // The writer has already been disposed here, which flushes it, so the stream
                    // holds the whole text when it is read.
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        public override string ToString() {
            return serialized;
        }

        private static object Read(JsonElement element) {
            switch (element.ValueKind) {
                case JsonValueKind.Object:
                    var json = new JSON();
                    foreach (var property in element.EnumerateObject()) {
                        json.fields[property.Name] = Read(property.Value);
                    }
                    return json;
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(Read).ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // Every number becomes a double, so integers above 2^53 lose precision.
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// JSON is checked before IEnumerable, and string before IEnumerable because a string is
        /// itself enumerable; anything not matched is written as a number.
        /// </summary>
        private static void Write(Utf8JsonWriter writer, object value) {
            var json = value as JSON;
            if (json != null) {
                writer.WriteStartObject();
                foreach (var field in json.fields) {
                    writer.WritePropertyName(field.Key);
                    Write(writer, field.Value);
                }
                writer.WriteEndObject();
            } else if (value == null) {
                writer.WriteNullValue();
            } else if (value is string) {
                writer.WriteStringValue((string) value);
            } else if (value is bool) {
                writer.WriteBooleanValue((bool) value);
            } else if (value is IEnumerable) {
                writer.WriteStartArray();
                foreach (var item in (IEnumerable) value) {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            } else {
                // A float goes through double, so 0.1f is written as 0.10000000149011612; a value
                // with no number conversion throws.
                writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
