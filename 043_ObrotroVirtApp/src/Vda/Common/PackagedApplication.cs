/*
 * Stores an application's raw start-details policy as a metadata entry under a fixed key. Only the
 * first assignment is kept.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    using System.Collections.Generic;
    using System.Linq;

    public abstract class PackagedApplication : AppVEntity
    {
        public const string RawStartDetailMetaKey = "RawStartDetails";

        public string ApplicationIdentifier { get; protected set; }

        public string SourcePath { get; protected set; }

        public virtual string StartDetailsPolicy
        {
            get => GetMetaValue(RawStartDetailMetaKey);
            set
            {
                // The key match ignores case. More than one matching entry makes SingleOrDefault
                // throw, and a default pair means no entry exists yet.
                var keyValuePair = OptionalMetadata.SingleOrDefault(exists => exists.Key.Equals(RawStartDetailMetaKey, System.StringComparison.OrdinalIgnoreCase));
                if (!keyValuePair.Equals(new KeyValuePair<string, string>()))
                {
                    return;
                }

                OptionalMetadata.Add(new KeyValuePair<string, string>(RawStartDetailMetaKey, value));
            }
        }
    }
}
