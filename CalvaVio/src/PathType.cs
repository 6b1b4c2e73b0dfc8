namespace CalvaVio
{
	/// <summary>
	/// rožšíření pro sjednocení přístupů k cestám
	/// </summary>
	public enum PathType
	{
		/// <summary>
		/// dočasné statické soubory nahrávané z internetu
		/// </summary>
		Cache,

		/// <summary>
		/// trvale uložené nadměrné objemy dat které je nutné stahovat ze sítě
		/// </summary>
		LargeFile,

		/// <summary>
		/// trvalé staické soubory které jsou soušástí aplikace nebo se někdy mohou na server nahrávát
		/// </summary>
		Persistent
	}
}
