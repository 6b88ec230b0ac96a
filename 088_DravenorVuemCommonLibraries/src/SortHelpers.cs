/*
 * Sorts assigned-item records by the Name of a matching entry in a separate list of full records,
 * for four kinds of item. Each comparer keeps the list it was built with. On every Compare it
 * loads both operands into a fresh match helper, searches the list once per operand with the
 * helper's MatchesX and MatchesY predicates, and compares the two names it finds ordinally. The
 * helper is created per call, so no comparison state is shared between calls.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public partial class VuemAssignedApplicationObjectsNameComparer : IComparer<VUEMAssignedApplication>
    {
        /// <summary>
        /// Held by reference, not copied: entries added to or renamed in this list after
        /// construction change how later comparisons order items.
        /// </summary>
        private readonly List<VUEMApplication> applications;

        public VuemAssignedApplicationObjectsNameComparer(List<VUEMApplication> curLst)
        {
            applications = curLst;
        }

        public int Compare(VUEMAssignedApplication x, VUEMAssignedApplication y)
        {
            // A new helper per call keeps the operand pair of one comparison from leaking into
            // another, even when several sorts use this comparer at once.
            VuemAssignedApplicationObjectsNameComparer.ApplicationMatch t = new VuemAssignedApplicationObjectsNameComparer.ApplicationMatch();
            t.x = x;
            t.y = y;
            // List.Find scans from the start and returns the first entry its predicate accepts, or
            // the element type's default value when none does, so each call costs two linear
            // scans. CompareOrdinal compares UTF-16 code units case-sensitively, so "Zeta" (Z =
            // 90) sorts before "alpha" (a = 97), and a null Name sorts before any non-null one.
            return string.CompareOrdinal(this.applications.Find(new System.Predicate<VUEMApplication>(t.MatchesX)).Name, this.applications.Find(new System.Predicate<VUEMApplication>(t.MatchesY)).Name);
        }

        private sealed partial class ApplicationMatch
        {
            /// <summary>
            /// Compare sets x and y before handing MatchesX and MatchesY to Find.
            /// </summary>
            public VUEMAssignedApplication x;

            public VUEMAssignedApplication y;

            public ApplicationMatch()
            {
            }
        }
    }

    public partial class VuemAssignedEnvVariableObjectsNameComparer : IComparer<VUEMAssignedEnvVariable>
    {
        private readonly List<VUEMEnvVariable> envVariables;

        public VuemAssignedEnvVariableObjectsNameComparer(List<VUEMEnvVariable> curLst)
        {
            envVariables = curLst;
        }

        public int Compare(VUEMAssignedEnvVariable x, VUEMAssignedEnvVariable y)
        {
            VuemAssignedEnvVariableObjectsNameComparer.EnvVariableMatch t = new VuemAssignedEnvVariableObjectsNameComparer.EnvVariableMatch();
            t.x = x;
            t.y = y;
            return string.CompareOrdinal(this.envVariables.Find(new System.Predicate<VUEMEnvVariable>(t.MatchesX)).Name, this.envVariables.Find(new System.Predicate<VUEMEnvVariable>(t.MatchesY)).Name);
        }

        private sealed partial class EnvVariableMatch
        {
            public VUEMAssignedEnvVariable x;

            public VUEMAssignedEnvVariable y;

            public EnvVariableMatch()
            {
            }
        }
    }

    public partial class VuemAssignedExtTaskObjectsNameComparer : IComparer<VUEMAssignedExtTask>
    {
        private readonly List<VUEMExtTask> extTasks;

        public VuemAssignedExtTaskObjectsNameComparer(List<VUEMExtTask> curLst)
        {
            extTasks = curLst;
        }

        public int Compare(VUEMAssignedExtTask x, VUEMAssignedExtTask y)
        {
            VuemAssignedExtTaskObjectsNameComparer.ExtTaskMatch t = new VuemAssignedExtTaskObjectsNameComparer.ExtTaskMatch();
            t.x = x;
            t.y = y;
            return string.CompareOrdinal(this.extTasks.Find(new System.Predicate<VUEMExtTask>(t.MatchesX)).Name, this.extTasks.Find(new System.Predicate<VUEMExtTask>(t.MatchesY)).Name);
        }

        private sealed partial class ExtTaskMatch
        {
            public VUEMAssignedExtTask x;

            public VUEMAssignedExtTask y;

            public ExtTaskMatch()
            {
            }
        }
    }

    public partial class VuemAssignedFileAssocObjectsNameComparer : IComparer<VUEMAssignedFileAssoc>
    {
        private readonly List<VUEMFileAssoc> fileAssocs;

        public VuemAssignedFileAssocObjectsNameComparer(List<VUEMFileAssoc> curLst)
        {
            fileAssocs = curLst;
        }

        public int Compare(VUEMAssignedFileAssoc x, VUEMAssignedFileAssoc y)
        {
            VuemAssignedFileAssocObjectsNameComparer.FileAssocMatch t = new VuemAssignedFileAssocObjectsNameComparer.FileAssocMatch();
            t.x = x;
            t.y = y;
            return string.CompareOrdinal(this.fileAssocs.Find(new System.Predicate<VUEMFileAssoc>(t.MatchesX)).Name, this.fileAssocs.Find(new System.Predicate<VUEMFileAssoc>(t.MatchesY)).Name);
        }

        private sealed partial class FileAssocMatch
        {
            public VUEMAssignedFileAssoc x;

            public VUEMAssignedFileAssoc y;

            public FileAssocMatch()
            {
            }
        }
    }
}
