namespace CalvaVio
{
	/// <summary>
	/// rozhraní pro zajištění idpendentního získávání specifických informací o zařízení
	/// </summary>
	public interface IDeviceInfoService
	{
		/// <summary>
		/// je uživatelský aparát telefon
		/// </summary>
		bool IsPhone { get; }

		/// <summary>
		/// je uživatelský aparát tablet
		/// </summary>
		bool IsTablet { get; }

		/// <summary>
		/// Je aplikace spuštěna ve virtuálním zařízení
		/// </summary>
		bool IsSimulator { get; }


		/// <summary>
		/// má obrazovka translucentní status bar
		/// </summary>
		bool HasTranslucentStatusBar { get; }

		/// <summary>
		/// má obrazovka translucentní info bar
		/// </summary>
		bool HasTranslucentNavigationBar { get; }


		/// <summary>
		/// nejmesnší šířka obrazovky v px
		/// </summary>
		double MinScreenWidth { get; }

		/// <summary>
		/// výška status baru
		/// </summary>
		double StatusBarHeight { get; }

		/// <summary>
		/// výška info baru
		/// </summary>
		double NavigationBarHeight { get; }
	}
}
