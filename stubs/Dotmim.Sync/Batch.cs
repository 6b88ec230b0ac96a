// Stand-in for the Dotmim.Sync 0.x sync framework (not served by NuGet here): the changes of one
// sync step, kept in memory or as batch part files in a folder of their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Dotmim.Sync.Data;
using Dotmim.Sync.Data.Surrogate;

namespace Dotmim.Sync.Batch
{
    public class BatchInfo
    {
        public BatchInfo(bool isInMemory, string batchDirectory)
        {
            this.InMemory = isInMemory;
            this.BatchDirectory = batchDirectory;
        }

        public bool InMemory { get; set; }

        public string BatchDirectory { get; set; }

        public string DirectoryName { get; set; }

        /// <summary>Index of the current part.</summary>
        public int BatchIndex { get; set; }

        public List<BatchPartInfo> BatchPartsInfo { get; set; } = new List<BatchPartInfo>();

        public void GenerateNewDirectoryName()
        {
            this.DirectoryName = DateTime.UtcNow.ToString("yyyy_MM_dd_HHmmss") + "_" + Guid.NewGuid().ToString("N");
        }

        public string GenerateNewFileName(string batchIndex)
        {
            return $"{batchIndex}_{Guid.NewGuid():N}.batch";
        }

        public string GetDirectoryFullPath()
        {
            return Path.Combine(this.BatchDirectory, this.DirectoryName);
        }

        /// <summary>The set of one part, from memory or from its file.</summary>
        public DmSet GetSet(BatchPartInfo part)
        {
            return this.InMemory ? part.Set : BatchPart.Deserialize(part.FileName).ConvertToDmSet();
        }

        public void Clear(bool deleteFiles)
        {
            foreach (var part in this.BatchPartsInfo)
            {
                part.Clear();
            }

            if (deleteFiles && !string.IsNullOrEmpty(this.DirectoryName) && Directory.Exists(this.GetDirectoryFullPath()))
            {
                Directory.Delete(this.GetDirectoryFullPath(), true);
            }

            this.BatchPartsInfo.Clear();
        }
    }

    [Serializable]
    public class BatchPartInfo
    {
        public int Index { get; set; }

        public bool IsLastBatch { get; set; }

        /// <summary>Full path of the part's file, when the batch is not kept in memory.</summary>
        public string FileName { get; set; }

        /// <summary>The part's rows, when the batch is kept in memory.</summary>
        public DmSet Set { get; set; }

        public void Clear()
        {
            this.Set = null;
        }
    }

    /// <summary>Writes and reads a batch part file.</summary>
    public static class BatchPart
    {
        public static void Serialize(DmSetSurrogate set, string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));

            using (var stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, set);
            }
        }

        public static DmSetSurrogate Deserialize(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (DmSetSurrogate)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
