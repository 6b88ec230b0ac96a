/*
 * Abstract base for privilege-management rules: it holds the fields every rule kind shares, gives
 * them an ordering, and supplies condition methods that subclasses override for their own
 * condition type. Subclass constructors forward all shared fields to the protected constructor
 * here and then set RuleType. CompareTo walks the shared fields in a fixed order, then the
 * assigned users, then hands the condition lists to the matching subclass's CompareConditions, and
 * only at the end compares CollectionType. AddCondition and GetConditions throw unless a subclass
 * overrides them.
 */
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules
{
    /// <summary>
    /// XmlInclude and KnownType list the derived rule classes so the XML and data-contract
    /// serializers accept those types where the declared type is this base class.
    /// </summary>
    [XmlInclude(typeof(WemPrivilegeMgmtHashRule))]
    [XmlInclude(typeof(WemPrivilegeMgmtSelfElevationRule))]
    [XmlInclude(typeof(WemPrivilegeMgmtPathRule))]
    [XmlInclude(typeof(WemPrivilegeMgmtPublisherRule))]
    [DataContract]
    [KnownType(typeof(WemPrivilegeMgmtHashRule))]
    [KnownType(typeof(WemPrivilegeMgmtSelfElevationRule))]
    [KnownType(typeof(WemPrivilegeMgmtPathRule))]
    [KnownType(typeof(WemPrivilegeMgmtPublisherRule))]
    public abstract class WemPrivilegeMgmtRule : IComparable, IComparable<WemPrivilegeMgmtRule>, IBulkDataProviderBase<WemPrivilegeMgmtRule>
    {
        [DataMember]
        public abstract RuleType RuleType { get; set; }

        public abstract bool IsValid { get; }

        public abstract WemPrivilegeMgmtRule Clone();

        /// <summary>
        /// Every rule gets a non-null AssignedUsers list here; the parameter constructor chains to
        /// this one, so CompareTo can read Count on both sides.
        /// </summary>
        protected WemPrivilegeMgmtRule()
        {
            AssignedUsers = new List<VUEMItem>();
        }

        /// <summary>
        /// Provide the IdRule with the rest of the parameters assigned by database
        /// </summary>
        /// <param name="idRule"></param>
        /// <param name="site"></param>
        /// <param name="ruleGuid"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="type"></param>
        /// <param name="applytoChildProcesses"></param>
        /// <param name="cliParams">Command line parameters</param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="useRegex"></param>
        /// <param name="revisionId"></param>
        /// <param name="granCtrlForChildProcesses"></param>
        /// <param name="reserved01"></param>
        protected WemPrivilegeMgmtRule(long idRule, long site, Guid ruleGuid, string name,
            string description, RuleCollectionType type, int applytoChildProcesses, int granCtrlForChildProcesses,
            string startTime, string endTime, bool useRegex, string cliParams, long revisionId,string reserved01)
            : this()
        {
            IdRule = idRule;
            IdSite = site;
            RuleGuid = ruleGuid;
            RuleName = name;
            Description = description;
            CollectionType = type;
            ApplytoChildProcesses = applytoChildProcesses;
            GranCtrlForChildProcesses = granCtrlForChildProcesses;
            StartTime = startTime;
            EndTime = endTime;
            UseRegex = useRegex;
            CliParams = cliParams;
            RevisionId = revisionId;
            Reserved01 = reserved01;
        }

        /// <summary>
        /// Rejects null or empty values and sets only UserSid; AssignedUsers is left unchanged.
        /// </summary>
        public void AssignUser(string userSid)
        {
            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentException("User Sid cannot be null or empty", nameof(userSid));
            }
            UserSid = userSid;
        }

        [DataMember]
        public long IdRule { get; set; }

        [DataMember]
        // ReSharper disable once InconsistentNaming
        public long IdSite { get; set; }

        [DataMember]
        public Guid RuleGuid { get; set; }

        [DataMember]
        public string RuleName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public RuleCollectionType CollectionType { get; set; }

        [DataMember]
        public int ApplytoChildProcesses { get; set; }

        /// <summary>
        /// IsRequired false lets data-contract deserialization succeed when this member is missing;
        /// the property then keeps its default.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int GranCtrlForChildProcesses { get; set; }

        [DataMember]
        public string StartTime { get; set; }

        [DataMember]
        public string EndTime { get; set; }

        [DataMember(
            IsRequired = false
            )]
        public bool UseRegex { get; set; }

        [DataMember(IsRequired = false)]
        public string CliParams { get; set; }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        [DataMember]
        public string UserSid { get; set; }

        [DataMember]
        public List<VUEMItem> AssignedUsers { get; set; }

        /// <summary>
        /// Orders by RuleGuid, IdSite, UserSid, RuleName, Description, the two child-process
        /// integers, StartTime, EndTime, UseRegex and CliParams, returning at the first difference;
        /// IdRule, RevisionId and Reserved01 play no part.
        /// </summary>
        public int CompareTo(WemPrivilegeMgmtRule other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (other == null)
            {
                return 1;
            }

            var ret = RuleGuid.CompareTo(other.RuleGuid);
            if (ret != 0)
            {
                return ret;
            }

            ret = IdSite.CompareTo(other.IdSite);
            if (ret != 0)
            {
                return ret;
            }

            // Ordinal string comparison sorts a null UserSid before any non-null value and treats
            // two nulls as equal.
            ret = string.Compare(UserSid,other.UserSid, StringComparison.Ordinal); 
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(RuleName,other.RuleName, StringComparison.Ordinal); 
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(Description, other.Description, StringComparison.Ordinal);
            if (ret != 0)
            {
                return ret;
            }

            ret = ApplytoChildProcesses.CompareTo( other.ApplytoChildProcesses ); 
            if (ret != 0)
            {
                return ret;
            }

            ret = GranCtrlForChildProcesses.CompareTo(other.GranCtrlForChildProcesses);
            if (ret != 0)
            {
                return ret;
            }


            ret = string.Compare(StartTime, other.StartTime, StringComparison.Ordinal); ;
            if (ret != 0)
            {
                return ret;
            }

            ret = string.Compare(EndTime, other.EndTime, StringComparison.Ordinal); 
            if (ret != 0)
            {
                return ret;
            }

            ret = UseRegex.CompareTo( other.UseRegex ); 
            if (ret != 0)
            {
                return ret;
            }

            // Null and empty command lines compare as equal because both are replaced by
            // string.Empty before the comparison.
            ret = string.Compare(CliParams ?? string.Empty, other.CliParams ?? string.Empty, StringComparison.Ordinal); 
            if (ret != 0)
            {
                return ret; 
            }

            var assignedUsers = true;
            // Assigned users match when the counts agree and each own user has a counterpart with
            // the same IdItem and Type; list order does not matter.
            if (AssignedUsers.Count != other.AssignedUsers.Count)
            {
                assignedUsers = false;
            }
            else
            {
                AssignedUsers.ForEach(vuemPrincipal =>
                {
                    if (other.AssignedUsers.Any(au => au.IdItem == vuemPrincipal.IdItem && au.Type == vuemPrincipal.Type))
                    {
                        return;
                    }
                    assignedUsers = false;
                });
            }

            if (!assignedUsers)
            {
                // A mismatch in users returns 1 without a direction, so this stage only separates
                // equal from unequal rules.
                return 1;
            }

            // Conditions are compared only between rules of the same subclass; a mismatch in rule
            // class or in conditions returns 1.
            if (this is WemPrivilegeMgmtPathRule)
            {
                if (other is WemPrivilegeMgmtPathRule)
                {
                    if (!((WemPrivilegeMgmtPathRule)this).CompareConditions((WemPrivilegeMgmtPathRule)other))
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if (this is WemPrivilegeMgmtPublisherRule)
            {
                if (other is WemPrivilegeMgmtPublisherRule)
                {
                    if (!((WemPrivilegeMgmtPublisherRule)this).CompareConditions((WemPrivilegeMgmtPublisherRule)other))
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if (this is WemPrivilegeMgmtHashRule)
            {
                if (other is WemPrivilegeMgmtHashRule)
                {
                    if (!((WemPrivilegeMgmtHashRule)this).CompareConditions((WemPrivilegeMgmtHashRule)other))
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if (this is WemPrivilegeMgmtSelfElevationRule)
            {
                if (other is WemPrivilegeMgmtSelfElevationRule)
                {
                    if (!((WemPrivilegeMgmtSelfElevationRule)this).CompareConditions((WemPrivilegeMgmtSelfElevationRule)other))
                    {
                        return 1;
                    }
                }
                else
                {
                    return 1;
                }
            }

            // Reached only when everything above is equal, so two rules that differ only in
            // CollectionType are ordered by that enum.
            return CollectionType.CompareTo( other.CollectionType ); 
        }

        /// <summary>
        /// A null argument sorts this rule after it, and the same reference gives 0 before any type
        /// check.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            if (ReferenceEquals(this, obj))
            {
                return 0;
            }

            if (!(obj is WemPrivilegeMgmtRule))
            {
                // Anything that is not a rule throws instead of being ordered.
                throw new ArgumentException("Invalid Object Type");
            }

            return CompareTo((WemPrivilegeMgmtRule)obj);
        }

        public BulkDataProviderBase<WemPrivilegeMgmtRule> GetDataTable()
        {
            // Each call builds a new bulk data provider over this rule instead of reusing one.
            return new WemPrivilegeMgmtBulkDataProvider(this);
        }

        /// <summary>
        /// The base class supports no conditions: each AddCondition overload and GetConditions
        /// throws NotSupportedException unless a subclass overrides it. Calling the overload for a
        /// different condition kind, such as a hash condition on a path rule, therefore throws.
        /// </summary>
        public virtual void AddCondition(PathCondition condition) 
        {
            throw new NotSupportedException();
        }

        public virtual List<ConditionBase> GetConditions()
        {
            throw new NotSupportedException();
        }

        public virtual void AddCondition(HashCondition condition)
        {
            throw new NotSupportedException();
        }


        public virtual void AddCondition(PublisherCondition condition)
        {
            throw new NotSupportedException();
        }
    }
}
