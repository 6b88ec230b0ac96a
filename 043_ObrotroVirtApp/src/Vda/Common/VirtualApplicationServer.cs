/*
 * Defines serializable Request and Response messages, each pairing a task or result code with a
 * string body, and a Shortcut value object. The Shortcut constructor turns null arguments into
 * empty strings. Equality and hashing both use the same five fields: Target, IconPath, Arguments,
 * WorkingDirectory and ApplicationId. Two shortcuts that differ only in File or ShowCommand
 * therefore count as equal and hash alike.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security.Principal;

    using Obrotro.PZ.PowerShellManager;
    using Obrotro.VirtApp.Vda.Common.Server;
    using Obrotro.VirtApp.Studio.PowerShellManager;

    using ICSharpCode.SharpZipLib.Lzw;

    /// <summary>
    /// Marked [Serializable] so instances can pass through .NET serialization; MessageBody carries
    /// any payload the task needs as plain text.
    /// </summary>
    [Serializable]
    public class Request
    {
        public RequestTask RequestTask;

        public string MessageBody;
    }

    [Serializable]
    public class Response
    {
        public ResponseCode ResponseCode;

        public string MessageBody;
    }

    public class Shortcut : IEquatable<Shortcut>
    {
        public Shortcut(string file, string target, string iconPath, string arguments, string workingDirectory, string showCommand, string applicationId)
        {
            // Nulls become empty strings here only; the public setters can still store null later,
            // which is why GetHashCode and Equals guard against it.
            this.File = file ?? string.Empty;
            this.Target = target ?? string.Empty;
            this.IconPath = iconPath ?? string.Empty;
            this.Arguments = arguments ?? string.Empty;
            this.WorkingDirectory = workingDirectory ?? string.Empty;
            this.ShowCommand = showCommand ?? string.Empty;
            this.ApplicationId = applicationId ?? string.Empty;
        }

        public string File { get; set; }

        public string Target { get; set; }

        public string IconPath { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public string ShowCommand { get; set; }

        public string ApplicationId { get; set; }

        public override int GetHashCode()
        {
            // Each field's hash is multiplied by 397 and XORed with the next, so field order
            // affects the result; File and ShowCommand are left out to stay consistent with
            // Equals.
            int hashCode = this.Target != null ? this.Target.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (this.IconPath != null ? this.IconPath.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.Arguments != null ? this.Arguments.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.WorkingDirectory != null ? this.WorkingDirectory.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.ApplicationId != null ? this.ApplicationId.GetHashCode() : 0);
            return hashCode;
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                "File={0}, Target={1}, Arguments={2}, WorkingDir={3}, ShowCmd={4}, ApplicationId={5}",
                this.File,
                this.Target,
                this.Arguments,
                this.WorkingDirectory,
                this.ShowCommand,
                this.ApplicationId);
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for a null or non-Shortcut argument, which the interface
            // Equals then rejects.
            return ((IEquatable<Shortcut>)this).Equals(obj as Shortcut);
        }

        bool IEquatable<Shortcut>.Equals(Shortcut other)
        {
            // string.Equals compares ordinally and case-sensitively, so paths differing only in
            // letter case are unequal.
            return other != null
                   && string.Equals(this.Target, other.Target)
                   && string.Equals(this.IconPath, other.IconPath)
                   && string.Equals(this.Arguments, other.Arguments)
                   && string.Equals(this.WorkingDirectory, other.WorkingDirectory)
                   && string.Equals(this.ApplicationId, other.ApplicationId);
        }
    }
}
