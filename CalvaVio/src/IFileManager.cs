using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace CalvaVio
{
    /// <summary>
    /// rozhraní pro sjednocing přístupů k súboru na disku k file systém
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// existuje soubor
        /// </summary>
        bool FileExists(string path);

        /// <summary>
        /// smaže soubor
        /// </summary>
        void DeleteFile(string path);

        /// <summary>
        /// přesune soubor
        /// </summary>
        void MoveFile(string fromPath, string toPath);

        /// <summary>
        /// získá stnream pro čtení souboru
        /// </summary>
        Stream GetFileReadStream(string path);

        /// <summary>
        /// získá stream pro zápis do souboru
        /// </summary>
        Stream GetFileWriteStream(string path);

        /// <summary>
        /// stáhne soubor a uloží ho na soubor; umožňuje reportovat průběh a přerušení
        /// </summary>
        Task DownloadFile(string url, string path, CancellationToken token, Action<long, long> progressAction);
    }
}
