namespace ObdaVik.Enums
{
    /// <summary>
    /// Outcome of a client upgrade request.
    /// </summary>
    public enum StartUpdateResult
    {
        /// <summary>
        /// The update has started
        /// </summary>
        Started,
        /// <summary>
        /// The client requested an upgrade while the service is already downloading the installer.
        /// </summary>
        UpdateInProgress,
        /// <summary>
        /// The client requested an upgrade and CF is already running the most recent version
        /// </summary>
        NoUpdateAvailable
    }
}
