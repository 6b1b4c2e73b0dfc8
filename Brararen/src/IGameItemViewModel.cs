namespace Brararen
{
    using CalvaVio;

    /// <summary>
    /// Entity which encapsulate all informations about one game.
    /// </summary>
    public interface IGameItemViewModel
    {
        /// <summary>
        /// Gets a value indicating whether title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets a value indicating whether game is locked.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Gets a value indicating content of the game.
        /// </summary>
        ContentLocker ContentLocker { get; }

        /// <summary>
        /// Gets a value indicating whether fallback image. 
        /// </summary>
        string FallbackImage { get; }

        /// <summary>
        /// Gets a value indicating whether cover image.
        /// </summary>
        BasicFile CoverImage { get; }

        /// <summary>
        /// Gets play game view model.
        /// </summary>
        BaseViewModel PlayGameViewModel { get; }

        /// <summary>
        /// Gets play preview game view model.
        /// </summary>
        BaseViewModel PlayPreviewGameViewModel { get; }
    }
}
