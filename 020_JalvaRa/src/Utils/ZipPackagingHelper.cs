/*
 * Archives log files into a zip package, leaving out the last file in the array, and returns the
 * files actually added. Each file becomes one part named after it and is copied in 2 KB chunks. A
 * file that cannot be read or copied is skipped silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace JalvaRa.Utils
{
    public class ZipPackagingHelper
    {
        public static List<FileInfo> ZipCompressLogs(FileInfo[] files, string LogPath, string zipFileName)
        {
            List<FileInfo> filesAdded = new List<FileInfo>();
            // OpenOrCreate adds parts to any archive already at that path, and the package is
            // written when the using block disposes it. Because the loop bound is files.Length -
            // 1, zero or one file produces no parts and an empty list.
            using (Package compressed = Package.Open(Path.Combine(LogPath, zipFileName), FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                //skip the last one - that's the one that's in use
                for (int i = 0; i < files.Length - 1; i++)
                {
                    try
                    {
                        using (FileStream originalFileStream = files[i].OpenRead())
                        {
                            if (originalFileStream.CanRead)
                            {
                                Uri uri = new Uri("/" + Path.GetFileName(files[i].Name), UriKind.Relative);
                                PackagePart newPart = compressed.CreatePart(uri, "application/zip", CompressionOption.Normal);
                                int bufferSize = 1024 * 2;
                                byte[] buffer = new byte[bufferSize];
                                int byteCount = originalFileStream.Read(buffer, 0, bufferSize);
                                using (Stream writeStream = newPart.GetStream())
                                {
                                    while (byteCount > 0)
                                    {
                                        writeStream.Write(buffer, 0, byteCount);
                                        byteCount = originalFileStream.Read(buffer, 0, bufferSize);
                                    }
                                }
                                // Reached only after the whole file has been copied; an exception
                                // earlier leaves the file out without logging.
                                filesAdded.Add(files[i]);
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            return filesAdded;
        }

    }
}
