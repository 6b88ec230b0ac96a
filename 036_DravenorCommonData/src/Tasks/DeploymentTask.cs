using System.Runtime.Serialization;

namespace Dravenor.Common.Data.Tasks
{
    /// <summary>
    /// Task that copies files from a network storage location to a local path on the client.
    /// </summary>
    [DataContract]
    public class DeploymentTask : Task
    {
        public DeploymentTask()
            : base(TaskType.Deployment)
        {
            Description = string.Empty;
            // -1 marks that no network storage has been chosen yet.
            NetworkStorageId = -1;
            SourcePath = string.Empty;
            DestinationPath = string.Empty;
        }

        public DeploymentTask(long id, long revisionId, string name, string description, long networkStorageId, string sourcePath,
            string destinationPath)
            : base(id, revisionId, name, description, TaskType.Deployment)
        {
            NetworkStorageId = networkStorageId;
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
        }

        [DataMember]
        public long NetworkStorageId { get; set; }

        /// <summary>
        ///     Internal source of file(s) to downloads - Full UNC
        /// </summary>
        [DataMember]
        public string SourcePath { get; set; }

        /// <summary>
        ///     Where to copy the file to on the client - local path
        /// </summary>
        [DataMember]
        public string DestinationPath { get; set; }
    }
}
