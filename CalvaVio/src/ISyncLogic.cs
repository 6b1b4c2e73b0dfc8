using System;
using System.Collections.Generic;
using System.Reactive;

namespace CalvaVio
{
	/// <summary>
	/// Controls where the sync methods read from and whether they refresh the cache.
	/// </summary>
	public enum SyncMode
	{
		/// <summary>
		/// vynuceně přes keš
		/// </summary>
		ForceLocal,

		/// <summary>
		/// vynuceně z internetu a nastavení keše
		/// </summary>
		ForceRemote,

		/// <summary>
		/// přednostně přes keš, v případě nenadlezení z internetu se nastavení keše
		/// </summary>
		TryLocalThanRemote,

		/// <summary>
		/// přiednostně s internetu, v případě selání z keš
		/// </summary>
		TryRemoteFallbackLocal,

		/// <summary>
		/// An alias, not a separate mode; it has the same value as TryLocalThanRemote, so changing
		/// one changes the default of every sync call.
		/// </summary>
		Default = TryLocalThanRemote
	}

	/// <summary>
	/// rozhraní pro správu obsahu aplilace
	/// </summary>
	public interface ISyncLogic
	{
		/// <summary>
		/// nastavuje režım kde úspěšněné platby se vrací na jednom místě a nezáleží na tom odkut platba byla ovlivněna
		/// </summary>
		IObservable<StorePurchase> PurchasesObservable { get; }

		/// <summary>
		/// stahá seznam modelů základních informací které se nacházejí ve sbírce určeného typu a odpovídají n-zapůsobení danými tagy
		/// </summary>
		/// <typeparam name="T">Cílový typ sbírky modelů</typeparam>
		/// <param name="tags">seznam tagů</param>
		/// <param name="syncMode">režím načtění dat</param>
		IObservable<List<T>> GetStubs<T>(List<string> tags, SyncMode syncMode = SyncMode.TryLocalThanRemote) where T : BaseModel;

		/// <summary>
		/// stáhá  údaje z modelu v určitém typu
		/// </summary>
		/// <typeparam name="T">Cílový typ sbírky modelů</typeparam>
		/// <param name="id">id tažených položek ze sbírky</param>
		/// <param name="syncMode">režím načtění dat</param>
		IObservable<T> GetModel<T>(int id, SyncMode syncMode = SyncMode.TryLocalThanRemote) where T : BaseModel;

		/// <summary>
		/// stáhá  údaje z modelu v typu TStub a nabízí ho jako interní typ
		/// </summary>
		/// <typeparam name="TStub">typ base možného nalezení</typeparam>
		/// <typeparam name="T">interní typ</typeparam>
		/// <param name="tags">seznam tagu</param>
		/// <param name="syncMode">režím načtění dat</param>
		IObservable<T> GetModel<TStub, T>(List<string> tags, SyncMode syncMode = SyncMode.TryLocalThanRemote) where TStub : BaseModel where T : TStub;

		/// <summary>
		/// stahá určitý počet  modelů v určitém typu
		/// </summary>
		/// <typeparam name="T">Cílový typ sbírky modelů</typeparam>
		/// <param name="ids">seznam id tažených položek ze sbírky</param>
		/// <param name="syncMode">režím načtění dat</param>
		IObservable<List<T>> GetModels<T>(List<int> ids, SyncMode syncMode = SyncMode.TryLocalThanRemote) where T : BaseModel;

		/// <summary>
		/// stahá  pole modelů v typu TStub a nabízí ho jako interní typ
		/// </summary>
		/// <typeparam name="TStub">typ base možného nalezení</typeparam>
		/// <typeparam name="T">interní typ</typeparam>
		/// <param name="tags">seznam tagů</param>
		/// <param name="syncMode">režím načtění dat</param>
		IObservable<List<T>> GetModels<TStub, T>(List<string> tags, SyncMode syncMode = SyncMode.TryLocalThanRemote) where TStub : BaseModel where T : TStub;

		/// <summary>
		/// vrací zda se soubor právě stahuje
		/// </summary>
		/// <param name="file">soubor</param>
		bool IsDownloadingFile(BasicFile file);

		/// <summary>
		/// zatrzymí načítání
		/// </summary>
		/// <param name="file">položka poslaná v poslední verzi na stahování v metodě DownloadFiles</param>
		void CancelBackgroundDownload(BasicFile file);

		/// <summary>
		/// debaloudje stav stahování daného objektu
		/// </summary>
		/// <param name="file">soubor</param>
		IObservable<Notification<FileDownloadProgress>> GetFileDownloadProgress(BasicFile file);

		/// <summary>
		/// debaloduje stav stahování daných objektů
		/// </summary>
		/// <param name="files">Pole souborů</param>
		IObservable<FilesDownloadProgress> DownloadFiles(bool background, bool serial, params  BasicFile[] files);

		/// <summary>
		/// obnoví platby na obchodě
		/// </summary>
		IObservable<List<StorePurchase>> RestorePurchases();

		/// <summary>
		/// započítává nákup
		/// </summary>
		IObservable<StorePurchase> Purchase(bool background, ContentLocker contentLocker);
	}
}
