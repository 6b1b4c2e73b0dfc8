using CalvaVio;

/// <summary>
/// Partial class representing application
/// </summary>
namespace Brararen
{
    public partial class App : SelnenoApplication
    {
        /// <summary>
        /// API url
        /// </summary>
        public static readonly string API_URL = "https://www.songbook-service.example/api/v1";

        /// <summary>
        /// API key
        /// </summary>
        public static readonly string API_KEY = "YOUR_API_KEY";

        /// <summary>
        /// If it is debug mode, true or false
        /// </summary>
        public static readonly bool IS_DEBUG = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public App()
        {
            // Loads the resource dictionary from App.xaml first, so the sizes and colours exist
            // before any page looks up their keys; navigating before this could leave those
            // lookups unresolved.
            InitializeComponent();
            // The main menu is the first screen the app opens.
            base.InitializeNavigation(new MainMenuViewModel());
        }

        /// <summary>
        /// On start event handler
        /// </summary>
        protected override void OnStart() { }

        /// <summary>
        /// When is app going to sleep
        /// </summary>
        protected override void OnSleep() { }

        /// <summary>
        /// On resume some app
        /// </summary>
        protected override void OnResume() { }
    }
}
