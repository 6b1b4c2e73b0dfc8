/*
 * Loads models from a REST API and keeps serialized copies as files in the persistent
 * "models_storage" directory. Each getter builds a local reader, a remote reader and a local
 * writer, and hands them to getForCaching, which picks the order from the RestCaching mode. Remote
 * URLs come from attributes on the model type, are merged with the injected base URL, and carry an
 * Api-Token header when credentials exist. Posts never touch the local store. StoreModel writes to
 * the same "TypeName:id" file that GetModel(id) and GetModels read.
 */
using Ninject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace CalvaVio {
    public class RestServiceImpl : IRestService {
        public static readonly string DIR_NAME = "models_storage";
        public static readonly string NAME_COMPONENT_DELIM = ":";

        private readonly string baseUrl;
        private readonly ILocalPathService localPathService;
        private readonly IModelStreamSerializer modelSerializer;
        private readonly IFileManager fileManager;
        private readonly IAuthenticationService authenticationService;

        public RestServiceImpl(
            [Named("BaseUrl")] string baseUrl,
            ILocalPathService localPathService,
            IModelStreamSerializer modelSerializer,
            IFileManager fileManager,
            IAuthenticationService authenticationService
        ) {
            this.baseUrl = baseUrl;
            this.localPathService = localPathService;
            this.modelSerializer = modelSerializer;
            this.fileManager = fileManager;
            this.authenticationService = authenticationService;
        }

        public Task<T> GetModel<T>(
            RestCaching caching = RestCaching.Default
        ) where T : BaseModel {
            // A singleton has no id, so 0 takes its place: a type named Settings maps to
            // "Settings:0".
            string localPath = typeof(T).Name + NAME_COMPONENT_DELIM + 0;
            return getForCaching(
                caching,
                () => getLocalModel(localPath, stream => modelSerializer.Deserialize<T>(stream)),
                () => getRemoteModel(
                    getAttribute<T, SingletonRemoteGetAttribute>().Url,
                    stream => modelSerializer.Deserialize<T>(stream)
                ),
                (data) => putLocalModel(localPath, (stream) => modelSerializer.Serialize(data, stream))
            );
        }

        public Task<T> GetModel<T>(
            int id,
            RestCaching caching = RestCaching.Default
        ) where T : BaseModel {
            string localPath = typeof(T).Name + NAME_COMPONENT_DELIM + id;
            // The attribute URL's "{id}" placeholder is replaced by the id, so "items/{id}" with
            // id 7 becomes "items/7", while the local file is "TypeName:7".
            return getForCaching(
                caching,
                () => getLocalModel(localPath, stream => modelSerializer.Deserialize<T>(stream)),
                () => getRemoteModel(
                    getAttribute<T, IdentityRemoteGetAttribute>().Url
                        .Replace("{id}", id.ToString()),
                    stream => modelSerializer.Deserialize<T>(stream)
                ),
                (data) => putLocalModel(localPath, (stream) => modelSerializer.Serialize(data, stream))
            );
        }

        public Task<List<T>> GetModels<T>(
            List<int> ids,
            RestCaching caching = RestCaching.Default
        ) where T : BaseModel {
            // Resolved once and shared by the local reader and the writer; each item gets its own
            // "TypeName:id" file instead of one file per list, so single-id reads can reuse these
            // files.
            string storeDirectory = localPathService.GetDirectoryPath(PathType.Persistent, DIR_NAME);
            // All ids are read locally at once; if any file fails to open or parse, Task.WhenAll
            // throws, and in default mode the whole list is fetched remotely rather than partly.
            return getForCaching(
                caching,
                // Each stream is disposed by its own read, also when another id's file is missing.
                async () => (await Task.WhenAll(ids.Select(id => Path.Combine(storeDirectory,
                    typeof(T).Name + NAME_COMPONENT_DELIM + id
                )).Select(async path => {
                    using (var stream = fileManager.GetFileReadStream(path)) {
                        return await modelSerializer.Deserialize<T>(stream);
                    }
                }))).ToList(),
                () => getRemoteModel(
                    getAttribute<T, IdentityListRemoteGetAttribute>().Url
                        .Replace("{ids}", RequestUtils.GetIdsString(ids)),
                    stream => modelSerializer.DeserializeList<T>(stream)
                ),
                async (data) => {
                    // Files are named by each returned model's Id rather than the requested ids,
                    // and all write streams are opened before any serialization starts.
                    var items = data.Select(model => Tuple.Create(model, Path.Combine(storeDirectory,
                        typeof(T).Name + NAME_COMPONENT_DELIM + model.Id
                    ))).Select(tuple => Tuple.Create(tuple.Item1, fileManager.GetFileWriteStream(tuple.Item2))).ToList();
                    // Every model is serialized concurrently into its own stream; the finally
                    // block disposes each stream even when a write throws.
                    try {
                        await Task.WhenAll(items.Select(
                            tuple => modelSerializer.Serialize(tuple.Item1, tuple.Item2))
                        );
                    } finally {
                        items.ForEach(tuple => tuple.Item2.Dispose());
                    }
                }
            );
        }

        public Task<List<T>> GetModelStubs<T>(
            List<string> tags,
            RestCaching caching = RestCaching.Default
        ) where T : BaseModel {
            // The whole stub list is cached as one file keyed by the tags string, so each distinct
            // tags string is a separate entry.
            string localPath = typeof(T).Name + NAME_COMPONENT_DELIM + RequestUtils.GetTagsString(tags);
            return getForCaching(
                caching,
                () => getLocalModel(localPath, stream => modelSerializer.DeserializeList<T>(stream)),
                () => getRemoteModel(
                    RequestUtils.AppendUrlParameter(
                        getAttribute<T, StubListRemoteGetAttribute>().Url,
                        "tags",
                        RequestUtils.GetTagsString(tags)
                    ),
                    stream => modelSerializer.DeserializeList<T>(stream)
                ),
                (data) => putLocalModel(localPath, (stream) => modelSerializer.SerializeList(data, stream))
            );
        }

        public Task<TResult> PostModel<T, TResult>(
            T model
        ) {
            // The reply is parsed as TResult, which need not be the type that was sent.
            var url = getAttribute<T, RemotePostAttribute>().Url;
            return postRemoteModel(url,
                (stream) => modelSerializer.Serialize(model, stream),
                (stream) => modelSerializer.Deserialize<TResult>(stream)
            );
        }

        public Task<TResult> PostModels<T, TResult>(
            List<T> models
        ) {
            // The URL comes from the element type T's attribute, not from the list type.
            var url = getAttribute<T, RemotePostAttribute>().Url;
            return postRemoteModel(url,
                (stream) => modelSerializer.SerializeList(models, stream),
                (stream) => modelSerializer.Deserialize<TResult>(stream)
            );
        }

        public Task StoreModel<T>(T model) where T : BaseModel {
            return putLocalModel(typeof(T).Name + NAME_COMPONENT_DELIM + model.Id,
                (stream) => modelSerializer.Serialize(model, stream));
        }

        private async Task<T> getForCaching<T>(
            RestCaching caching,
            Func<Task<T>> localGetter,
            Func<Task<T>> remoteGetter,
            Func<T, Task> localPutter
        ) {
            // ForceLocal never contacts the network and lets local errors reach the caller.
            switch (caching) {
            case RestCaching.ForceLocal:
                return await localGetter();
            case RestCaching.ForceNetwork:
                var res = await remoteGetter();
                // A failed local save is swallowed so the fetched result is still returned; errors
                // from the remote call itself propagate.
                try {
                    await localPutter(res);
                } catch (Exception) { }
                return res;
            default:
                // The default mode treats any local exception, such as a missing file or a null
                // parse result, as a cache miss; a remote failure in the catch block propagates to
                // the caller.
                try {
                    return await localGetter();
                } catch (Exception) {
                    var remoteRes = await remoteGetter();
                    try {
                        await localPutter(remoteRes);
                    } catch (Exception) { }
                    return remoteRes;
                }
            }
        }

        private async Task<T> getLocalModel<T>(
            string path,
            Func<Stream, Task<T>> parseFunc
        ) {
            var storeDirectory = localPathService.GetDirectoryPath(PathType.Persistent, DIR_NAME);
            var resultPath = Path.Combine(storeDirectory, path);
            using (var stream = fileManager.GetFileReadStream(resultPath)) {
                var data = await parseFunc(stream);
                // Turning null into an exception makes the default mode fall back to the network
                // instead of returning an empty result.
                if (data == null) {
                    throw new Exception("No local data");
                }
                return data;
            }
        }

        private async Task putLocalModel(
            string path,
            Func<Stream, Task> serializeFunc
        ) {
            var storeDirectory = localPathService.GetDirectoryPath(PathType.Persistent, DIR_NAME);
            var resultPath = Path.Combine(storeDirectory, path);
            using (var stream = fileManager.GetFileWriteStream(resultPath)) {
                await serializeFunc(stream);
            }
        }

        private async Task<T> getRemoteModel<T>(
            string url,
            Func<Stream, Task<T>> parseFunc
        ) {
            var request = (HttpWebRequest)WebRequest.CreateHttp(RequestUtils.MergeUrls(baseUrl, url));
            request.Method = "GET";
            request.Accept = "application/json";
            // Without credentials the request is sent with no token header.
            if (authenticationService.Credentials != null) {
                request.Headers["Api-Token"] = authenticationService.Credentials.Token;
            }
            // FromAsync wraps the Begin/End response pair in a Task; ConfigureAwait(false) lets
            // parsing continue off the caller's context.
            using (var response = await Task.Factory.FromAsync(
                    request.BeginGetResponse,
                    request.EndGetResponse,
                    null
                ).ConfigureAwait(false))
            using (var stream = response.GetResponseStream()) {
                return await parseFunc(stream);
            }
        }

        private async Task<TResult> postRemoteModel<TResult>(
            string url,
            Func<Stream, Task> serializeFunc,
            Func<Stream, Task<TResult>> parseFunc
        ) {
            var request = (HttpWebRequest)WebRequest.CreateHttp(RequestUtils.MergeUrls(baseUrl, url));
            request.Method = "POST";
            request.Accept = "application/json";
            request.ContentType = "application/json";
            if (authenticationService.Credentials != null) {
                request.Headers["Api-Token"] = authenticationService.Credentials.Token;
            }
            // The body is written and its stream disposed before the response is requested,
            // because the request must be complete before it is sent.
            using (var reqStream = await Task.Factory.FromAsync(
                request.BeginGetRequestStream,
                request.EndGetRequestStream,
                null
            ).ConfigureAwait(false)) {
                await serializeFunc(reqStream);
            }
            // The response is parsed with the caller's parseFunc, so the reply type is independent
            // of what was posted.
            using (var response = await Task.Factory.FromAsync(
                request.BeginGetResponse,
                request.EndGetResponse,
                null
            ).ConfigureAwait(false))
            using (var stream = response.GetResponseStream()) {
                return await parseFunc(stream);
            }
        }

        private TAttr getAttribute<T, TAttr>() where TAttr : Attribute {
            // Reflection reads the attribute from T's type info; a type without it throws
            // ArgumentException before any file or network access.
            var attr = typeof(T).GetTypeInfo().GetCustomAttribute<TAttr>();
            if (attr == null) {
                throw new ArgumentException("Supplied type does not define GET attribute.");
            }
            return attr;
        }
    }
}
