/*
 * Turns models and lists of models into UTF-8 JSON on a stream and back, using Json.NET. Each call
 * does its work on the thread pool through Task.Run and returns the task. All four methods share
 * one serializer whose resolver writes property names in lower snake case.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace CalvaVio{
    public class JsonModelStreamSerializer: IModelStreamSerializer
    {
        
        /// <summary>
        /// Null properties are left out on write. JSON members with no matching property are
        /// skipped on read. Populate fills properties missing from the JSON with their
        /// DefaultValueAttribute value.
        /// </summary>
        readonly JsonSerializer jsonSerializer = new JsonSerializer { 
            Formatting = Newtonsoft.Json.Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new UnderscoreMappingResolver(),
            DefaultValueHandling = DefaultValueHandling.Populate,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
        /// <summary>
        /// No byte order mark is written, and invalid bytes are replaced rather than throwing.
        /// </summary>
        readonly System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding(false, false);

        public Task Serialize<T>(T model, Stream stream)
        {
            return Task.Run(() =>
            {
                // Disposing the StreamWriter also closes the stream passed in, so the caller
                // cannot write more to it afterwards.
                using (StreamWriter writer = new StreamWriter(stream, encoding))
                {
                    using (JsonWriter jsonWriter = new JsonTextWriter(writer))
                    {
                        // Passing typeof(T) makes the declared type, not the runtime type, drive
                        // the contract.
                        jsonSerializer.Serialize(jsonWriter, model, typeof(T));
                    }
                }
            });
        }

        public Task SerializeList<T>(List<T> model, Stream stream)
        {
            return Task.Run(() =>
            {
                using (StreamWriter writer = new StreamWriter(stream, encoding))
                {
                    using (JsonWriter jsonWriter = new JsonTextWriter(writer))
                    {
                        jsonSerializer.Serialize(jsonWriter, model, typeof(List<T>));
                    }
                }
            });
        }

        public Task<T> Deserialize<T>(Stream stream)
        {
            return Task.Run(() =>
            {
                // As on the write side, disposing the reader closes the caller's stream once
                // deserialization ends.
                using (StreamReader reader = new StreamReader(stream, encoding))
                {
                    using (JsonReader jsonReader = new JsonTextReader(reader))
                    {
                        return jsonSerializer.Deserialize<T>(jsonReader);
                    }
                }
            });
        }

        public Task<List<T>> DeserializeList<T>(Stream stream)
        {
            return Task.Run(() =>
            {
                using (StreamReader reader = new StreamReader(stream, encoding))
                {
                    using (JsonReader jsonReader = new JsonTextReader(reader))
                    {
                        return jsonSerializer.Deserialize<List<T>>(jsonReader);
                    }
                }
            });
        }
    }
}
