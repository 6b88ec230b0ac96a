/*
 * Contract for reading and setting a file's creation and last-write times in UTC, passed as long
 * values per path.
 */
namespace JalvaRa.FileSystem
{
    public interface IAttributeManager
    {
        void SetCreationTimeUtc(string path, long creationTimeUtc);
        void SetLastWriteTimeUtc(string path, long lastWriteTimeUtc);

        long GetCreationTimeUtc(string path);
        long GetLastWriteTimeUtc(string path);
    }
}
