/*
 * Declares the launcher's exception types. Each class adds no state or behaviour, so callers tell
 * the failures apart only by type. Every class has the four usual constructors: no arguments, a
 * message, a message with an inner exception, and a protected serialization constructor. Together
 * with the Serializable attribute on each class, the serialization constructor lets a formatter
 * rebuild the exception from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// The Serializable attribute is not inherited from Exception, so each class here carries its
    /// own.
    /// </summary>
    [Serializable]
    public class ParameterParsingException : Exception
    {
        public ParameterParsingException()
        {
        }

        public ParameterParsingException(string message)
            : base(message)
        {
        }

        public ParameterParsingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// There are no extra fields, so the base constructor restores everything, including the
        /// message and inner exception.
        /// </summary>
        protected ParameterParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }

    /// <summary>
    /// Carries nothing beyond the message and inner exception; only its type sets it apart from
    /// ParameterParsingException.
    /// </summary>
    [Serializable]
    public class InvalidLauncherParameterException : Exception
    {
        public InvalidLauncherParameterException()
        {
        }

        public InvalidLauncherParameterException(string message)
            : base(message)
        {
        }

        public InvalidLauncherParameterException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Used only by serialization formatters; the base class restores all the state.
        /// </summary>
        protected InvalidLauncherParameterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Same shape as the other types here. Callers that catch Exception broadly also catch this
    /// one, so type-specific handlers must come first.
    /// </summary>
    [Serializable]
    public class SyncFailedException : Exception
    {
        public SyncFailedException()
        {
        }

        public SyncFailedException(string message)
            : base(message)
        {
        }

        public SyncFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected SyncFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Plain exception type with no fields; the message text is the only detail it carries.
    /// </summary>
    [Serializable]
    public class HashMatchFailedException : Exception
    {
        public HashMatchFailedException()
        {
        }

        public HashMatchFailedException(string message)
            : base(message)
        {
        }

        public HashMatchFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected HashMatchFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Plain exception type; the message and inner exception come only from the constructor
    /// arguments.
    /// </summary>
    [Serializable]
    public class AppVClientNotInstalledException : Exception
    {
        public AppVClientNotInstalledException()
        {
        }

        public AppVClientNotInstalledException(string message)
            : base(message)
        {
        }

        public AppVClientNotInstalledException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected AppVClientNotInstalledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The type name is used exactly as written, so any catch clause must spell it the same way.
    /// </summary>
    [Serializable]
    public class PackageSidelaodingNotEnabledException : Exception
    {
        public PackageSidelaodingNotEnabledException()
        {
        }

        public PackageSidelaodingNotEnabledException(string message)
            : base(message)
        {
        }

        public PackageSidelaodingNotEnabledException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PackageSidelaodingNotEnabledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Wrapping the original failure as the inner exception keeps its stack trace available to
    /// handlers.
    /// </summary>
    [Serializable]
    public class PowerShellExecutionFailedException : Exception
    {
        public PowerShellExecutionFailedException()
        {
        }

        public PowerShellExecutionFailedException(string message)
            : base(message)
        {
        }

        public PowerShellExecutionFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PowerShellExecutionFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
