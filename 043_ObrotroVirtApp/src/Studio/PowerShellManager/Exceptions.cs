using System;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// A package manifest could not be read.
    /// </summary>
    public class ManifestException : Exception
    {
        public ManifestException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A deployment or user configuration file could not be read.
    /// </summary>
    public class InvalidConfigFileException : Exception
    {
        public InvalidConfigFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A file could not be read from a package archive.
    /// </summary>
    public class ZipFileException : Exception
    {
        public ZipFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class InternalException : Exception
    {
        public InternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// The machine named as the App-V management server did not answer as one.
    /// </summary>
    public class InvalidAppVManagementServerException : Exception
    {
        public InvalidAppVManagementServerException(string message)
            : base(message)
        {
        }

        public InvalidAppVManagementServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The machine named as the App-V publishing server did not answer as one.
    /// </summary>
    public class InvalidAppVPublishingServerException : Exception
    {
        public InvalidAppVPublishingServerException(string message)
            : base(message)
        {
        }

        public InvalidAppVPublishingServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
