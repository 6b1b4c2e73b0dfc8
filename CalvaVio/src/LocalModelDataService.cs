/*
 * Stores small values tied to a particular model instance as serialized files in the persistent
 * "models_data" directory, with an in-memory dictionary in front of them. Each value is named
 * "TypeName:Id:key". GetModelData checks the dictionary first, then the file, and falls back to
 * the supplied default. SetModelData writes the file and then updates the dictionary. The lock
 * guards only the dictionary, so file I/O runs outside it. The async serializer is awaited by
 * blocking.
 */
using System.Collections.Generic;
using System.IO;

namespace CalvaVio {
    public class LocalModelDataService : IModelDataService {
        private static readonly string DIR_NAME = "models_data";
        private static readonly string NAME_COMPONENT_DELIM = ":";

        private readonly ILocalPathService localPathService;
        private readonly IModelStreamSerializer modelSerializer;
        private readonly IFileManager fileManager;
        /// <summary>
        /// Maps the file name to the last value read or written for it, shared by both methods
        /// under lock (cache).
        /// </summary>
        private readonly IDictionary<string, object> cache = new Dictionary<string, object>();

        public LocalModelDataService(
            ILocalPathService localPathService,
            IModelStreamSerializer modelSerializer,
            IFileManager fileManager
        ) {
            this.localPathService = localPathService;
            this.modelSerializer = modelSerializer;
            this.fileManager = fileManager;
        }

        public T GetModelData<T, TModel>(
            TModel model,
            string key,
            T defVal
        ) where TModel : BaseModel {
            var modelName = typeof(TModel).Name;
            // Example: model type User with Id 5 and key "avatar" gives "User:5:avatar", which
            // serves as both the cache key and the file name.
            var fileName = modelName + NAME_COMPONENT_DELIM + model.Id + NAME_COMPONENT_DELIM + key;
            lock (cache) {
                if (cache.ContainsKey(fileName)) {
                    var val = cache[fileName];
                    // A cached value of another type, or a cached null, fails this check and falls
                    // through to a fresh disk read.
                    if (val is T) {
                        return (T)val;
                    }
                }
            }
            var storeDirectory = localPathService.GetDirectoryPath(PathType.Persistent, DIR_NAME);
            var resultPath = Path.Combine(storeDirectory, fileName);
            // The default is returned only when no file exists, and it is not cached, so the next
            // call checks the disk again.
            if (!fileManager.FileExists(resultPath)) {
                return defVal;
            }
            using (var stream = fileManager.GetFileReadStream(resultPath)) {
                var result = modelSerializer.Deserialize<T>(stream).Result;
                lock (cache) {
                    cache[fileName] = result;
                }
                return result;
            }
        }

        public void SetModelData<T, TModel>(
            TModel model,
            string key,
            T data
        ) where TModel : BaseModel {
            var modelName = typeof(TModel).Name;
            var fileName = modelName + NAME_COMPONENT_DELIM + model.Id + NAME_COMPONENT_DELIM + key;
            var storeDirectory = localPathService.GetDirectoryPath(PathType.Persistent, DIR_NAME);
            var resultPath = Path.Combine(storeDirectory, fileName);
            // The cache is updated only after Serialize completes, so a failed write leaves the
            // previous cached value in place.
            using (var stream = fileManager.GetFileWriteStream(resultPath)) {
                modelSerializer.Serialize(data, stream).Wait();
                lock (cache) {
                    cache[fileName] = data;
                }
            }
        }
    }
}
