using System.Windows.Input;

namespace Brararen
{
    using CalvaVio;

    /// <summary>
    /// Entity which encapsulate all informations about one tale.
    /// </summary>
    public interface IMediaItemViewModel
    {
        /// <summary>
        /// Gets a value indicating whether title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a value indicating whether cover image.
        /// </summary>
        BasicFile CoverImage { get; }

        /// <summary>
        /// Gets a value indicating whether fallback image.
        /// </summary>
        string FallbackImage { get; }

        /// <summary>
        /// Gets a value indicating whether data file.
        /// </summary>
        VersionedBasicFile DataFile { get; }

        /// <summary>
        /// Gets or sets a value indicating whether data progress.
        /// </summary>
        double DataProgress { get; set; }

        /// <summary>
        /// Gets whether progress of download data is visible.
        /// </summary>
        bool IsProgressVisible { get; }

        /// <summary>
        /// Gets a value indicating whether game is locked.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Gets whether game is not locked.
        /// </summary>
        bool IsNotLocked { get; }

        /// <summary>
        /// Gets command which open options for the tale.
        /// </summary>
        ICommand OpenOptionsCommand { get; }
    }
}
