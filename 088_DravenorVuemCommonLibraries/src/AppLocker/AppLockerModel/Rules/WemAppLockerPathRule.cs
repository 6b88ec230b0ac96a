/*
 * Models a path-based WEM AppLocker rule: one path condition that says which files the rule
 * covers, plus path, publisher and hash exceptions that carve files back out of it. The Add
 * overrides append conditions and exceptions to four lists, which are also exposed as data members
 * for serialization. IsValid then checks their shape and contents. Condition kinds not overridden
 * here fall through to the base class, which throws NotSupportedException.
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
    public class WemAppLockerPathRule : WemAppLockerRule
    {
        /// <summary>
        /// Field initializers give every list an empty value, so a rule built by any constructor
        /// can be added to at once.
        /// </summary>
        private List<PathCondition> _pathConditions = new List<PathCondition>();

        private List<PathCondition> _filePathExceptions = new List<PathCondition>();

        private List<PublisherCondition> _publisherExceptions = new List<PublisherCondition>();

        private List<HashCondition> _hashExceptions = new List<HashCondition>();

        private WemAppLockerPathRule()
        { }

        /// <summary>
        /// Passes 0 as the rule id to the base constructor and stores everything else as given.
        /// </summary>
        public WemAppLockerPathRule(long site, Guid ruleGuid, string name, string description,  RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : base(0, site, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        { }

        public WemAppLockerPathRule(long idRule, long site, Guid ruleGuid, string name, string description, RuleCollectionType type, RuleActionType action, int state, long revisionId, string reserved01)
            : base(idRule, site, ruleGuid, name, description, type, action, state, revisionId, reserved01)
        {
            // Records the rule kind so code holding only a WemAppLockerRule reference can tell it
            // is a file path rule.
            RuleType = RuleType.File;
        }

        [DataMember]
        public sealed override RuleType RuleType { get; set; }

        [DataMember]
        public List<PathCondition> PathConditions
        {
            get { return _pathConditions; }
            set { _pathConditions = value; }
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
                // Requires exactly one path condition, and that condition must be valid; every
                // exception list must hold only valid items. TrueForAll returns true on an empty
                // list, so a rule with no exceptions passes. Example: two valid path conditions
                // give Count 2 and so false; zero conditions fail Any().
                return _pathConditions.Any()
                    && (_pathConditions.Count == 1 && _pathConditions[0].IsValid
                    && _filePathExceptions.TrueForAll(x => x.IsValid)
                    && _publisherExceptions.TrueForAll(x => x.IsValid)
                    && _hashExceptions.TrueForAll(x => x.IsValid));
            }
        }

        public override void AddCondition(PathCondition condition)
        {
            if (condition == null)
                throw new ArgumentNullException("condition");
            // No duplicate check is made: adding the same condition twice leaves two entries, and
            // IsValid then returns false.
            _pathConditions.Add(condition);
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
            // A path used as an exception goes to its own list, kept apart from the path
            // conditions above.
            _filePathExceptions.Add(exception);
        }

        public override void AddException(PublisherCondition exception)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");
            _publisherExceptions.Add(exception);
        }
    }
}
