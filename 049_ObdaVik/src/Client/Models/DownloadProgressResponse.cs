namespace ShareFile.Client.Windows.Models.Types.ServiceCommands
{
    /// <summary>
    /// Sent to the client, before the final CommandResponse, while the installer downloads.
    /// </summary>
    public class DownloadProgressResponse
    {
        public int ProgressPercentage { get; set; }

        public DownloadProgressResponse(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }
    }
}
