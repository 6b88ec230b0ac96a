/*
 * Reads a zip archive with SharpZipLib to check for, or copy out, one named file entry, matching
 * entry names without regard to case and skipping directory entries. Each call opens the archive
 * anew, logs entry and exit through Logger, and turns a missing archive or I/O failure into
 * ZipFileException. A separate message is used when the I/O error text reports a logon failure.
 * Extract returns a MemoryStream set to position 0, which is empty when no entry matched.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System.Diagnostics.CodeAnalysis;
    using System;
    using System.Globalization;
    using System.IO;

    using ICSharpCode.SharpZipLib.Zip;

    /// <summary>
    /// This class is used to extract streams from a zip file.
    /// </summary>
    internal static class ZipExtractor
    {
        /// <summary>
        /// Pull a file from a zip file
        /// </summary>
        /// <param name="zipFile">the location of the file we are about to extract</param>
        /// <param name="fileToExtract">the target location of the file we are attempting to extract</param>
        /// <returns>A memory stream of the return value</returns>
        public static Stream Extract(string zipFile, string fileToExtract)
        {
            Logger.LogEntry("Extract");
            try
            {
                // The stream is created before the archive opens so that the no-match path can
                // return it empty instead of null; callers should check Length.
                var memoryStream = new MemoryStream();

                // Open the zip file for reading
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Extracting {0}", zipFile), "Extract");

                // The archive is disposed when this block exits, including on the early return
                // from inside the loop.
                using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFile))
                {
                    foreach (ZipEntry e in z)
                    {
                        // Only extract files
                        if (!e.IsFile || !e.Name.Equals(fileToExtract, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // The entry's input stream is disposed after copying, while the copied
                        // bytes stay in the memory stream.
                        using (Stream zstream = z.GetInputStream(e))
                        {
                            zstream.CopyTo(memoryStream);
                            // CopyTo leaves the position at the end, so without this reset the
                            // caller's first read would return no bytes.
                            memoryStream.Position = 0;
                            // Only the first matching entry in archive order is returned; any
                            // later entry with the same name is ignored.
                            return memoryStream;
                        }
                    }
                }

                // Reached only when no file entry matched; the caller still gets an empty stream,
                // not an exception.
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The requested file: {0} was not fond in the zip file.", zipFile), true, "Extract");
                return memoryStream;
            }
            catch (FileNotFoundException ex)
            {
                const string Description = "Error occurred while extracting .appv";
                Logger.LogError(string.Format(CultureInfo.InvariantCulture, "File Not Found Exception. Zip file : {0} , fileToExtract : {1}", zipFile, fileToExtract), ex, "Extract");
                throw new ZipFileException(" Zip Exception - " + Description, ex);
            }
            catch (IOException e)
            {
                // The message text is compared exactly and with case, so any other wording goes to
                // the generic error below.
                if (e.Message.Equals("Logon failure: unknown user name or bad password."))
                {
                    const string Description = "Zip extraction failed due to unknown username or bad password.";
                    Logger.LogError(Description, e, "Extract");
                    throw new ZipFileException(Description, e);
                }

                Logger.LogError("IO Exception  occurred .", e, "Extract");
                throw new ZipFileException("Zip Exception - Error occurred while extracting .appv", e);
            }
            finally
            {
                // Runs whether the method returns or throws, so every LogEntry has a matching
                // LogExit.
                Logger.LogExit("Extract");
            }
        }

        /// <summary>
        /// Searches zip for the existence of a file.
        /// </summary>
        /// <param name="zipFile">The file to search</param>
        /// <param name="file">The file to search for</param>
        /// <returns>Returns true if the file exists</returns>
        public static bool FileExists(string zipFile, string file)
        {
            Logger.LogEntry("FileExists");
            try
            {
                // Scans every entry until the first file whose name matches ignoring case; a
                // directory with that name does not count.
                using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFile))
                {
                    foreach (ZipEntry e in z)
                    {
                        // Only list files
                        if (!e.IsFile)
                        {
                            continue;
                        }

                        if (e.Name.Equals(file, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                // Reached after the whole archive was scanned with no matching file entry.
                return false;
            }
            catch (FileNotFoundException ex)
            {
                const string Description = "Error occurred while extracting.appv";
                Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Zip Exception - {0}. ZipFile : {1} , file : {2}", Description, zipFile, file), ex, "FileExists");
                throw new ZipFileException("Zip Exception - Error occurred while extracting .appv", ex);
            }
            catch (IOException ex)
            {
                // Same logon-failure text check as in Extract, with the other I/O errors mapped to
                // a generic ZipFileException.
                if (ex.Message.Equals("Logon failure: unknown user name or bad password."))
                {
                    const string Description = "Zip extraction failed due to unknown username or bad password.";
                    Logger.LogError(Description, ex, "FileExists");
                    throw new ZipFileException(Description, ex);
                }
                else
                {
                    const string Description = "Error occurred while extracting .appv";
                    Logger.LogError("Zip Exception - " + Description, ex, "FileExists");
                    throw new ZipFileException("Zip Exception - " + Description, ex);
                }
            }
            finally
            {
                Logger.LogExit("FileExists");
            }
        }
    }
}
