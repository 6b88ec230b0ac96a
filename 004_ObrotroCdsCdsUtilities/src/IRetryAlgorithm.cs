namespace Obrotro.Cds.CdsUtilities
{
    /// <summary>
    /// Gives the intervals to wait between retries.
    /// </summary>
    public interface IRetryAlgorithm
    {
        /// <returns>Retry interval in milliseconds.</returns>
        int NextRetryTimeout(object state);
        void Reset();
    }
}
