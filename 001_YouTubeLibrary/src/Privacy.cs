namespace YouTubeLibrary
{
    /// <summary>
    ///     Provides privacy options for YouTube videos
    /// </summary>
    public enum Privacy
    {
        /// <summary>
        ///     Available to anyone
        /// </summary>
        Public,

        /// <summary>
        ///     Available to the youtube user only
        /// </summary>
        Private,

        /// <summary>
        ///     Available to anone who knows the direct link.  Not available via search.
        /// </summary>
        Unlisted
    }
}
