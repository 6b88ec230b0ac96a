/*
 * Models a publisher-based WEM AppLocker rule: a single publisher condition naming the signed
 * files it covers, plus path, publisher and hash exceptions. Both public constructors end in the
 * ten-argument one, so RuleType is set to Publisher either way. The Add overrides fill four lists
 * that are also serialized as data members, and IsValid checks their shape. Condition kinds not
 * overridden here reach the base class and throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules
{
    [DataContract]
    public sealed class WemAppLockerPublisherRule : WemAppLockerRule
    {
        private List<PublisherCondition> _publisherConditions = new List<PublisherCondition>();

        private List<PathCondition> _filePathExceptions = new List<PathCondition>();

        private List<PublisherCondition> _publisherExceptions = new List<PublisherCondition>();

        private List<HashCondition> _hashExceptions = new List<HashCondition>();

        /// <summary>
        /// Leaves RuleType unset; the base parameterless constructor still creates AssignedUsers,
        /// and the field initializers still create the four lists.
        /// </summary>
        private WemAppLockerPublisherRule()
        {
        }

        public WemAppLockerPublisherRule(long idSite, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : this(0, idSite, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        {
        }

        public WemAppLockerPublisherRule(long idRule, long idSite, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : base(idRule, idSite, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        {
            RuleType = RuleType.Publisher;
        }

        [DataMember]
        public override RuleType RuleType { get; set; }

        [DataMember]
        public List<PublisherCondition> PublisherConditions
        {
            get { return _publisherConditions; }
            set { _publisherConditions = value; }
        }

        [DataMember]
        public List<PathCondition> FilePathExceptions
        {
            get { return _filePathExceptions; }
            set { _filePathExceptions = value; }
        }

        [DataMember]
        public List<PublisherCondition> PublisherExceptions
        {
            get { return _publisherExceptions; }
            set { _publisherExceptions = value; }
        }

        [DataMember]
        public List<HashCondition> HashExceptions
        {
            get { return _hashExceptions; }
            set { _hashExceptions = value; }
        }

        public override bool IsValid
        {
            get
            {
                // Valid only with exactly one valid publisher condition and all exceptions valid.
                // Empty exception lists pass because TrueForAll is true when there are no items.
                // For instance, one valid condition with one invalid hash exception yields false.
                return _publisherConditions.Any()
                        && (_publisherConditions.Count == 1 && _publisherConditions[0].IsValid
                        && _filePathExceptions.TrueForAll(x => x.IsValid)
                        && _publisherExceptions.TrueForAll(x => x.IsValid)
                        && _hashExceptions.TrueForAll(x => x.IsValid));
            }
        }

        public override void AddCondition(PublisherCondition condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");
            // Appends without checking for duplicates, so a second publisher condition turns
            // IsValid false.
            _publisherConditions.Add(condition);
        }

        public override void AddException(HashCondition exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            _hashExceptions.Add(exception);
        }

        public override void AddException(PathCondition exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            _filePathExceptions.Add(exception);
        }

        public override void AddException(PublisherCondition exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            // Publisher exceptions live in a list separate from the publisher conditions, so
            // adding one here never affects the single-condition count checked by IsValid.
            _publisherExceptions.Add(exception);
        }
    }
}
