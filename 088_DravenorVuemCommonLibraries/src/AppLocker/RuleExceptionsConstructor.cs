/*
 * Fills the native exception lists of an AppLocker rule from a WEM rule's path, publisher and hash
 * exceptions. The constructor only stores a Conditions delegate, and the native rule changes only
 * when that delegate is invoked. GetConditions forwards to the base overload.
 */
using System;
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.AppLocker.Exceptions;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    internal class RuleExceptionsConstructor : ConditionConstructorBase
    {
        public RuleExceptionsConstructor(Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.AppLockerRule nativeAppLockerRule,
            WemAppLockerRule rule)
            : base(nativeAppLockerRule, rule)
        {
            // Both arguments have already been passed to the base constructor at this point, so
            // these checks only guard the delegate set up below.
            if (nativeAppLockerRule == null)
            {
                throw new ArgumentNullException(nameof(nativeAppLockerRule));
            }
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }

            // Nothing is added at construction; each invocation appends to the native lists again.
            this.Conditions = () =>
            {
                foreach (var exe in rule.PathExceptions)
                {
                    var converted = new FilePathCondition(Path.Parse(exe.FilePath));
                    this.NativeAppLockerRule.PathExceptions.Add(converted);
                }

                foreach (var publisher in this.Rule.PublisherExceptions)
                {
                    // Each publisher exception is rebuilt from a Base64 certificate, its product
                    // name and a version range from VersionLow to VersionHigh.
                    var converted = new FilePublisherCondition(
                        new Publisher(Internal.X509Certificate.FromBase64String(publisher.CertificateBase64),
                            publisher.ProductName),
                        new VersionRange(publisher.VersionLow, publisher.VersionHigh));
                    this.NativeAppLockerRule.PublisherExceptions.Add(converted);
                }

                foreach (var hash in rule.HashExceptions)
                {
                    FileHashCondition condition;
                    // The file path is attached only when FullPath is non-empty and FileLength is
                    // not -1; otherwise the condition holds just the hash bytes, hash type and
                    // length, which may then be -1.
                    if (!string.IsNullOrEmpty(hash.FullPath) && hash.FileLength != -1)
                    {
                        condition = new FileHashCondition(new Hash(
                            Internal.AuthenticodeHashUtil.ConvertFromHexToByteArray(hash.HashValue),
                            (HashType)hash.HashData.HashType, hash.FileLength), Path.Parse(hash.FullPath));
                    }
                    else
                    {
                        condition = new FileHashCondition(new Hash(
                            Internal.AuthenticodeHashUtil.ConvertFromHexToByteArray(hash.HashValue),
                            (HashType)hash.HashData.HashType, hash.FileLength));
                    }
                    this.NativeAppLockerRule.HashExceptions.Add(condition);
                }
            };
        }

        /// <summary>
        /// Forwards to the base overload, passing true.
        /// </summary>
        public override IEnumerable<RuleCondition> GetConditions()
        {
            return this.GetConditions(true);
        }
    }
}
