/*
 * Loads models through a REST service under a sync mode that picks the local cache, the network or
 * both, and downloads batches of files with a cap on how many run at once. It also runs store
 * purchases and restores, posts them to the server and broadcasts them on a shared subject.
 * Per-key times of the last successful remote request decide whether a cached result is older than
 * ten minutes and should be refreshed. Each purchase that is broadcast clears those times, so the
 * next loads go to the network first. Every network path first awaits assumeLoggedIn, which runs
 * one login at a time. The downloadingFiles set is also the lock for the owner and
 * background-subscription maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ninject;

namespace CalvaVio
{
    public class SyncLogicImpl : ISyncLogic
    {
        /// <summary>
        /// Used as the limit on parallel downloads when a batch is not serial.
        /// </summary>
        private static readonly int MAX_CONCURRENT_DOWNLOADS = 10;
        /// <summary>
        /// 10*60*1000 = 600000 milliseconds, or ten minutes, compared against millisecond
        /// differences in getWithSyncMode.
        /// </summary>
        private static readonly int FORCE_REQUEST_DELAY = 10*60*1000;

        private readonly string appToken;
        private readonly IRestService restService;
        private readonly ILocalPathService localPathService;
        private readonly IFileManager fileManager;
        private readonly IPurchasesService purchasesService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Only ever set to true, after which logIn returns at once.
        /// </summary>
        private bool loggedIn;
        /// <summary>
        /// A count of one lets a single assumeLoggedIn run logIn at a time.
        /// </summary>
        private readonly SemaphoreSlim loginLock = new SemaphoreSlim(1);

        private readonly ISet<BasicFile> downloadingFiles = new HashSet<BasicFile>();
        /// <summary>
        /// Maps keys of the form "TypeName:id" to the millisecond time of the last remote request
        /// that succeeded.
        /// </summary>
        private readonly IDictionary<string, long> lastRemoteRequestTimes = new Dictionary<string, long>();
        /// <summary>
        /// Maps each file of a running batch to the batch's first file, so CancelBackgroundDownload
        /// can find the batch from any of its members.
        /// </summary>
        private readonly IDictionary<BasicFile, BasicFile> fileDownloadOwners = new Dictionary<BasicFile, BasicFile>();
        /// <summary>
        /// Keyed by the first file of each background batch.
        /// </summary>
        private readonly IDictionary<BasicFile, IDisposable> bgDownloadSubscriptions = new Dictionary<BasicFile, IDisposable>();
        /// <summary>
        /// Holds one subject per file, created on first use; entries are only ever added. Each
        /// subject starts with a null value that GetFileDownloadProgress filters out.
        /// </summary>
        private readonly IDictionary<BasicFile, ISubject<Notification<FileDownloadProgress>>> fileDownloadProgresses = new Dictionary<BasicFile, ISubject<Notification<FileDownloadProgress>>>();
        /// <summary>
        /// A null is pushed after every purchase, so a late subscriber replays null instead of an
        /// old purchase. PurchasesObservable hides that null.
        /// </summary>
        private readonly ISubject<StorePurchase> purchasesSubject = new BehaviorSubject<StorePurchase>(null);

        public SyncLogicImpl(
            [Named("AppToken")] string appToken,
            IRestService restService,
            ILocalPathService localPathService,
            IFileManager fileManager,
            IPurchasesService purchasesService,
            IAuthenticationService authenticationService
            )
        {
            this.appToken = appToken;
            this.restService = restService;
            this.localPathService = localPathService;
            this.fileManager = fileManager;
            this.purchasesService = purchasesService;
            this.authenticationService = authenticationService;

            // The subscription lasts as long as the instance, so every purchase resets all request
            // times to "never". Each key then counts as stale on its next load.
            PurchasesObservable.Subscribe(purchase =>
            {
                clearLastRequestTimes();
            });
        }

        public IObservable<StorePurchase> PurchasesObservable
        {
            get
            {
                // Removes the initial null and the null that follows each purchase.
                return purchasesSubject.Where(purchase => purchase != null);
            }
        }

        public IObservable<List<T>> GetStubs<T>(List<string> tags, SyncMode syncMode) where T : BaseModel
        {
            return getWithSyncMode(
                RequestUtils.GetTagsString(tags),
                syncMode,
                caching => restService.GetModelStubs<T>(tags, caching),
                true
                );
        }

        public IObservable<T> GetModel<T>(int id, SyncMode syncMode = SyncMode.TryLocalThanRemote) where T : BaseModel
        {
            return getWithSyncMode(
                id.ToString(),
                syncMode,
                caching => restService.GetModel<T>(id, caching),
                true
                );
        }

        public IObservable<T> GetModel<TStub, T>(List<string> tags, SyncMode syncMode = SyncMode.TryLocalThanRemote) where TStub : BaseModel where T : TStub
        {
            // The stub list is always fetched with TryRemoteFallbackLocal, whatever syncMode the
            // caller passes. An empty result errors with InvalidOperationException. Otherwise the
            // first stub's Id loads the full model.
            return GetStubs<TStub>(tags, SyncMode.TryRemoteFallbackLocal).SelectMany(stubs => {
                return stubs.Count == 0
                    ? Observable.Throw<T>(new InvalidOperationException())
                    : GetModel<T>(stubs[0].Id, syncMode);
            });
        }

        public IObservable<List<T>> GetModels<T>(List<int> ids, SyncMode syncMode = SyncMode.TryLocalThanRemote) where T : BaseModel
        {
            return getWithSyncMode(
                RequestUtils.GetIdsString(ids),
                syncMode,
                caching => restService.GetModels<T>(ids, caching),
                true
                );
        }

        public IObservable<List<T>> GetModels<TStub, T>(List<string> tags, SyncMode syncMode = SyncMode.TryLocalThanRemote) where TStub : BaseModel where T : TStub
        {
            // ToList waits for the stub request to complete and keeps the ids in stub order. Those
            // ids are then loaded in one GetModels call; no stubs gives an empty id list.
            return GetStubs<TStub>(tags, SyncMode.TryRemoteFallbackLocal)
                .SelectMany(stubs => stubs.ToObservable())
                .Select(stub => stub.Id)
                .ToList()
                .SelectMany(ids => GetModels<T>(new List<int>(ids), syncMode));
        }

        public bool IsDownloadingFile(BasicFile file)
        {
            lock (downloadingFiles)
            {
                return downloadingFiles.Contains(file);
            }
        }

        public IObservable<Notification<FileDownloadProgress>> GetFileDownloadProgress(BasicFile file)
        {
            // Hides the null that each per-file subject starts with.
            return getFileDownloadSubject(file).Where(progress => progress != null);
        }

        /// <summary>
        /// Accepts either the first file of a background batch or any other file in it, going
        /// through fileDownloadOwners. Disposing the subscription cancels the token that
        /// Observable.FromAsync passes to the download. The method does nothing for foreground
        /// batches and for batches that have already finished.
        /// </summary>
        public void CancelBackgroundDownload(BasicFile file)
        {
            lock (downloadingFiles)
            {
                BasicFile owner = file;
                if (!bgDownloadSubscriptions.ContainsKey(owner))
                {
                    if (!fileDownloadOwners.ContainsKey(owner))
                    {
                        return;
                    }

                    owner = fileDownloadOwners[owner];
                    if (!bgDownloadSubscriptions.ContainsKey(owner))
                    {
                        return;
                    }
                }

                bgDownloadSubscriptions[owner].Dispose();
            }
        }

        /// <summary>
        /// Any file that fails or is cancelled fails the whole batch. Each file's own subject gets
        /// 1/1 and completion when it finishes, or a FileDownloadException if the batch fails
        /// before that.
        /// </summary>
        public IObservable<FilesDownloadProgress> DownloadFiles(bool background, bool serial, params BasicFile[] files)
        {
            // Starts with null, which is filtered out, so subscribers see only real progress.
            BehaviorSubject<FilesDownloadProgress> progressSubject = new BehaviorSubject<FilesDownloadProgress>(null);
            // FromAsync is cold, so nothing downloads until something subscribes. In background
            // mode that is the Subscribe below; in foreground mode it is the caller's subscription
            // to the merged result.
            IObservable<FilesDownloadProgress> downloadTask = Observable.FromAsync(async token => {
                // Files are removed from this list as they complete. Whatever is left when the
                // batch fails gets a per-file error.
                List<BasicFile> remaining = files.ToList();

                try
                {
                    await assumeLoggedIn();

                    lock (downloadingFiles)
                    {
                        foreach (BasicFile file in files)
                        {
                            downloadingFiles.Add(file);
                            fileDownloadOwners[file] = files[0];
                        }
                    }

                    List<Task> downloading = new List<Task>();
                    // The stack is built from the reversed array so that Pop returns the files in
                    // their original order. For [a, b, c], c, b and a are pushed in that order,
                    // and a is on top.
                    Stack<BasicFile> queue = new Stack<BasicFile>(files.Reverse());
                    Dictionary<Task, BasicFile> mapping = new Dictionary<Task, BasicFile>();
                    int downloadedCount = 0;
                    progressSubject.OnNext(new FilesDownloadProgress(0, files.Length, files));

                    int maxConcurrent = serial ? 1 : MAX_CONCURRENT_DOWNLOADS;

                    while (queue.Count > 0 || downloading.Count > 0)
                    {
                        while (downloading.Count < maxConcurrent && queue.Count > 0)
                        {
                            BasicFile file = queue.Pop();
                            // Forwards the downloader's (done, total) pairs to this file's subject
                            // while the file is in flight.
                            Task fileTask = downloadFile(file, token, (done, total) => {
                                getFileDownloadSubject(file).OnNext(Notification.CreateOnNext(new FileDownloadProgress(done, total, file)));
                            });
                            downloading.Add(fileTask);
                            mapping[fileTask] = file;
                        }

                        // WhenAny does not throw for a failed task, so the sweep below checks
                        // every task's state itself.
                        await Task.WhenAny(downloading);

                        // The loop walks a copy because finished tasks are removed from
                        // downloading while it runs.
                        foreach (Task task in new List<Task>(downloading))
                        {
                            if (task.IsCanceled || task.IsFaulted)
                            {
                                // A cancelled task has a null Exception, so an
                                // OperationCanceledException stands in for it.
                                throw (Exception)task.Exception ?? new OperationCanceledException();
                            }

                            // Faulted and cancelled tasks have already thrown above, so only tasks
                            // that succeeded reach this block.
                            if (task.IsCompleted)
                            {
                                BasicFile file = mapping[task];
                                getFileDownloadSubject(file).OnNext(Notification.CreateOnNext(new FileDownloadProgress(1, 1, file)));
                                getFileDownloadSubject(file).OnNext(Notification.CreateOnCompleted<FileDownloadProgress>());

                                downloading.Remove(task);
                                remaining.Remove(file);
                                downloadedCount++;
                                progressSubject.OnNext(new FilesDownloadProgress(downloadedCount, files.Length, files));
                            }
                        }
                    }

                    // The task also returns the full count. A foreground subscriber to the merge
                    // therefore sees it twice: for 3 files, 3/3 from this subject and 3/3 from the
                    // task.
                    progressSubject.OnCompleted();

                    return new FilesDownloadProgress(files.Length, files.Length, files);
                }
                catch (Exception e)
                {
                    // Clearing remaining afterwards keeps the finally block from sending a second
                    // error for the same files.
                    foreach (BasicFile file in remaining)
                    {
                        getFileDownloadSubject(file).OnNext(Notification.CreateOnError<FileDownloadProgress>(new FileDownloadException(file, e)));
                    }
                    remaining.Clear();

                    progressSubject.OnError(e);

                    // Rethrowing makes the FromAsync observable error, so a foreground subscriber
                    // receives the failure.
                    throw e;
                }
                finally
                {
                    // Runs on success, failure and cancellation, so a file is never left marked as
                    // downloading.
                    lock (downloadingFiles)
                    {
                        foreach (BasicFile file in files)
                        {
                            downloadingFiles.Remove(file);
                            fileDownloadOwners.Remove(file);
                        }
                        // A finished or cancelled background batch no longer needs its subscription.
                        if (background)
                        {
                            bgDownloadSubscriptions.Remove(files[0]);
                        }
                    }

                    foreach (BasicFile file in remaining)
                    {
                        getFileDownloadSubject(file).OnNext(Notification.CreateOnError<FileDownloadProgress>(new FileDownloadException(file, new OperationCanceledException())));
                    }
                }
            }, TaskPoolScheduler.Default);
            
            // The empty handlers swallow errors from the background task. The caller learns of a
            // failure only through progressSubject and the per-file subjects.
            if (background)
            {
                lock (downloadingFiles)
                {
                    // Stored under the first file, which is also the key the finally block
                    // removes.
                    bgDownloadSubscriptions[files[0]] = downloadTask.Subscribe(progress => {
                    }, error => {
                    }, () => {
                    });
                }
                
                return progressSubject.Where(arg => arg != null);
            }

            // Merging makes the caller's subscription start downloadTask, and the task's final
            // count joins the progress stream.
            return Observable.Merge(progressSubject, downloadTask).Where(arg => arg != null);
        }

        /// <summary>
        /// Restored purchases are posted to the server and then published one by one, each setting
        /// off the request-time reset in the constructor.
        /// </summary>
        public IObservable<List<StorePurchase>> RestorePurchases()
        {
            return Observable.FromAsync(async token => {
                await assumeLoggedIn();

                List<StorePurchase> purchases = await purchasesService.RestorePurchases();
                if (purchases.Count == 0)
                {
                    return purchases;
                }

                // The type of the first purchase picks which post is made for the whole list.
                // Purchases of any other type go through neither branch.
                if (purchases[0] is PlayStorePurchase)
                {
                    await restService.PostModels<PlayStorePurchase, object>(purchases.Select(purchase => purchase as PlayStorePurchase).ToList());
                }
                else if (purchases[0] is AppStorePurchase)
                {
                    await restService.PostModels<AppStorePurchase, object>(purchases.Select(purchase => purchase as AppStorePurchase).ToList());
                }

                foreach (StorePurchase purchase in purchases)
                {
                    purchasesSubject.OnNext(purchase);
                }
                // Returns the subject to null, so new subscribers do not replay the last restored
                // purchase.
                purchasesSubject.OnNext(null);
                
                return purchases;
            });
        }

        /// <summary>
        /// The purchase is posted to the server before FinishPurchase. If the post fails, the store
        /// transaction is not finished.
        /// </summary>
        public IObservable<StorePurchase> Purchase(bool background, ContentLocker contentLocker)
        {
            IObservable<StorePurchase> purchaseTask = Observable.FromAsync(async token => {
                await assumeLoggedIn();

                StorePurchase purchase = await purchasesService.StartPurchase(contentLocker);
                if (purchase == null)
                {
                    // A null from the store counts as a failed purchase.
                    throw new PurchaseException("Unable to purchase");
                }
                if (purchase is PlayStorePurchase)
                {
                    await restService.PostModels<PlayStorePurchase, object>(new List<PlayStorePurchase>() { purchase as PlayStorePurchase });
                }
                else if (purchase is AppStorePurchase)
                {
                    await restService.PostModels<AppStorePurchase, object>(new List<AppStorePurchase>() { purchase as AppStorePurchase });
                }

                await purchasesService.FinishPurchase(purchase);

                return purchase;
            });

            // In background mode the purchase starts at once and errors are ignored. The returned
            // observable is the shared stream, which also carries purchases from other calls.
            if (background)
            {
                purchaseTask.Subscribe(purchase =>
                {
                    purchasesSubject.OnNext(purchase);
                    purchasesSubject.OnNext(null);
                }, error => {
                });
                return PurchasesObservable;
            }

            // Do publishes the purchase each time the caller's subscription yields one. The
            // purchase is not started until the caller subscribes.
            return purchaseTask.Do(purchase =>
            {
                purchasesSubject.OnNext(purchase);
                purchasesSubject.OnNext(null);
            });
        }

        private long getLastRequestTime(string key)
        {
            lock (lastRemoteRequestTimes)
            {
                // A missing key gives 0, which is always at least ten minutes old, so keys never
                // requested count as stale.
                return lastRemoteRequestTimes.ContainsKey(key)
                    ? lastRemoteRequestTimes[key]
                    : 0;
            }
        }

        private void setLastRequestTime(string key, long time)
        {
            lock (lastRemoteRequestTimes)
            {
                lastRemoteRequestTimes[key] = time;
            }
        }

        private void clearLastRequestTimes()
        {
            lock (lastRemoteRequestTimes)
            {
                lastRemoteRequestTimes.Clear();
            }
        }
        
        /// <summary>
        /// Locked because download tasks on pool threads and callers can ask for the same file at
        /// once.
        /// </summary>
        private ISubject<Notification<FileDownloadProgress>> getFileDownloadSubject(BasicFile file)
        {
            lock (fileDownloadProgresses)
            {
                if (!fileDownloadProgresses.ContainsKey(file))
                {
                    fileDownloadProgresses[file] = new BehaviorSubject<Notification<FileDownloadProgress>>(null);
                }

                return fileDownloadProgresses[file];
            }
        }

        /// <summary>
        /// Does nothing when the local copy is up to date.
        /// </summary>
        private async Task downloadFile(BasicFile file, CancellationToken token, Action<long, long> progressAction)
        {
            if (file.IsLocalFileUpToDate)
            {
                return;
            }

            // Each download gets a new file name, so the previous local file is kept until the new
            // download succeeds. If the download throws, the file's fields stay unchanged.
            string fileName = localPathService.GetNewFileName(PathType.LargeFile, BasicFile.FILES_DIR_NAME, file.Extension);
            string filePath = Path.Combine(localPathService.GetDirectoryPath(PathType.LargeFile, BasicFile.FILES_DIR_NAME), fileName);
            
            await fileManager.DownloadFile(file.Url, filePath, token, progressAction);
            
            // Runs while LocalFileName still names the previous file, before it is replaced below.
            file.DeleteLocal();
            file.LocalHash = file.Hash;
            file.LocalFileName = fileName;
        }

        /// <summary>
        /// Builds the request but does not run it. The timing decision uses times read now, not
        /// when the observable is subscribed.
        /// </summary>
        private IObservable<T> getWithSyncMode<T>(string id, SyncMode syncMode, Func<RestCaching, Task<T>> modelsGetter, bool allowCache)
        {
            // Every caller shown passes true, so caching is decided by syncMode alone.
            if (!allowCache)
            {
                syncMode = SyncMode.ForceRemote;
            }

            long currTime = DateTime.UtcNow.Ticks/TimeSpan.TicksPerMillisecond;
            // A list type uses its element type's name, so GetModel<X> for id 5 gives "X:5", while
            // a List<X> request uses the name "X" with its ids string.
            string timeKey = (typeof(T).GenericTypeArguments.Length > 0 ? typeof(T).GenericTypeArguments[0].Name : typeof(T).Name) + ":" + id;
            long lastRequestTime = getLastRequestTime(timeKey);

            IObservable<T> localRequest = Observable.FromAsync(async token =>
            {
                T res = await modelsGetter(RestCaching.ForceLocal).ConfigureAwait(false);
                await populateContentLockers(res).ConfigureAwait(false);
                return res;
            });
            IObservable<T> remoteRequest = Observable.FromAsync(async token =>
            {
                await assumeLoggedIn();

                T res = await modelsGetter(RestCaching.ForceNetwork).ConfigureAwait(false);
                await populateContentLockers(res).ConfigureAwait(false);
                // Records the time taken when the request was built, and only after the fetch and
                // locker population succeed.
                setLastRequestTime(timeKey, currTime);
                return res;
            });

            switch (syncMode)
            {
                case SyncMode.ForceLocal:
                    {
                        return localRequest;
                    }
                case SyncMode.ForceRemote:
                    {
                        return remoteRequest;
                    }
                case SyncMode.TryRemoteFallbackLocal:
                    {
                        // Stale means at least 600000 ms since the last remote success. With the
                        // last success at 0 and currTime at 700000, the network is tried first and
                        // the cache is used if it fails. With currTime at 300000, the cache is
                        // tried first.
                        if (currTime - lastRequestTime >= FORCE_REQUEST_DELAY)
                        {
                            return remoteRequest.Catch<T, Exception>(error => localRequest);
                        }
                        else
                        {
                            return localRequest.Catch((Exception error) => remoteRequest);
                        }
                    }
                default:
                    {
                        if (currTime - lastRequestTime >= FORCE_REQUEST_DELAY)
                        {
                            // When stale, the cached value is emitted first and the network result
                            // follows; a network error then just ends the stream. If the cache
                            // itself fails, the network request is used instead.
                            return localRequest.Concat(remoteRequest.Catch<T, Exception>(error => Observable.Empty<T>())).Catch((Exception error) => remoteRequest);
                        }
                        else
                        {
                            // Fresh data comes only from the cache, and the network is used only
                            // if the cache fails.
                            return localRequest.Catch((Exception error) => remoteRequest);
                        }
                    }
            }
        }

        private async Task assumeLoggedIn()
        {
            // One login at a time: requests that start together wait for it instead of each logging
            // in and storing its own credentials.
            await loginLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await logIn().ConfigureAwait(false);
            }
            finally
            {
                loginLock.Release();
            }
        }

        /// <summary>
        /// First tries the stored credentials and checks them with a network request for
        /// AppUserInfo.
        /// </summary>
        private async Task logIn()
        {
            if (loggedIn)
            {
                return;
            }

            try
            {
                Credentials credentials = await restService.GetModel<Credentials>(RestCaching.ForceLocal).ConfigureAwait(false);
                authenticationService.Credentials = credentials;

                await restService.GetModel<AppUserInfo>(RestCaching.ForceNetwork).ConfigureAwait(false);
            }
            catch (Exception error)
            {
                // A 401 or 403 response, or any error that is not a WebException, leads to a fresh
                // login. Other web errors, including ones without an HTTP response, are swallowed
                // and loggedIn is still set.
                bool relogin = false;
                if (error is System.Net.WebException)
                {
                    System.Net.HttpWebResponse response = ((System.Net.WebException)error).Response as System.Net.HttpWebResponse;
                    relogin = response != null && (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden);
                }
                else
                {
                    relogin = true;
                }

                if (relogin)
                {
                    // Requests new credentials with the app token, stores them, and checks them
                    // again. An error here propagates and leaves loggedIn false, so the next call
                    // tries again.
                    Credentials credentials = await restService.PostModel<CredentialsPostData, Credentials>(new CredentialsPostData(appToken, "", true)).ConfigureAwait(false);
                    authenticationService.Credentials = credentials;
                    await restService.StoreModel(credentials);
                    await restService.GetModel<AppUserInfo>(RestCaching.ForceNetwork).ConfigureAwait(false);
                }
            }

            loggedIn = true;
        }

        private async Task populateContentLockers(object obj)
        {
            // Any enumerable result is treated as a sequence of models, and a single model is
            // wrapped in a one-item list.
            IEnumerable<object> models = (obj is System.Collections.IEnumerable) ? (IEnumerable<object>)obj : new List<object>() { obj };
            // Collects lockers from lockable models and from every track of each album. Null
            // lockers are dropped.
            List<ContentLocker> lockers =
                models
                    .Where(model => model is LockableModel)
                    .Select(model => (model as LockableModel).ContentLocker)
                    .Concat(
                        models
                            .Where(model => model is MediaAlbum)
                            .SelectMany(model => (model as MediaAlbum).AllTracks)
                            .Select(track => track.ContentLocker)
                    )
                    .Where(locker => locker != null)
                    .ToList();

            try
            {
                // Errors from the store lookup are swallowed, so loading a model does not fail
                // when store products are unavailable.
                foreach (KeyValuePair<ContentLocker, StoreProduct> pair in await purchasesService.GetStoreProducts(lockers).ConfigureAwait(false))
                {
                    // Attaches each store product to its locker.
                    pair.Key.StoreProduct = pair.Value;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
