/*
 * File operations for Android, done with System.IO on paths the caller supplies, plus streamed
 * HTTP downloads that write the body to a new file in chunks and call the progress callback after
 * each chunk.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CalvaVio.Android
{
	public class AndroidFileManager : IFileManager
	{
		/// <summary>
		/// One client serves every instance; the class is bound without a scope, so a new instance
		/// comes with each resolve.
		/// </summary>
		private static readonly HttpClient httpClient = new HttpClient();

		public bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public void DeleteFile(string path)
		{
			File.Delete(path);
		}

		public void MoveFile(string fromPath, string toPath)
		{
			// File.Move fails when the target exists, so the target is removed first; File.Delete
			// does nothing when it is missing.
			File.Delete(toPath);
			File.Move(fromPath, toPath);
		}

		public Stream GetFileReadStream(string path)
		{
			return File.OpenRead(path);
		}

		public Stream GetFileWriteStream(string path)
		{
			return File.Create(path);
		}

		/// <summary>
		/// Reports the bytes written and the length the service announced; a failed or cancelled
		/// download leaves no partial file behind.
		/// </summary>
		public async Task DownloadFile(string url, string path, CancellationToken token, Action<long, long> progressAction)
		{
			try
			{
				// ResponseHeadersRead returns once the headers arrive, so the body is streamed
				// rather than held in memory.
				using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
				{
					response.EnsureSuccessStatusCode();
					// Without a Content-Length header the reported total is 0.
					var total = response.Content.Headers.ContentLength ?? 0;
					using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
					using (var output = File.Create(path))
					{
						var buffer = new byte[16384];
						long done = 0;
						int read;
						while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
						{
							await output.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
							done += read;
							// With a 40000-byte body and full reads, the callback gets (16384,
							// 40000), (32768, 40000), then (40000, 40000).
							progressAction(done, total);
						}
					}
				}
			}
			catch (Exception)
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				throw;
			}
		}
	}
}
