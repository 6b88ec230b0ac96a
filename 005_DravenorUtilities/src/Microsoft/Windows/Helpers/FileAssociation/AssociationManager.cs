using System.Collections.Generic;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Manages ProgID and FileAssociationInfo updates to the registry.
    /// </summary>
    /// <remarks>
    /// This class is designed to make the process of coordinating multiple associations to a single application
    /// more manageable. An example of this would be a ZIP file-based compression application. The application
    /// should be able to associate itself with many unique file extensions, such as .ZIP, .WAR, .JAR, and .CAB.
    /// Rather than create redundant structures in the FileAssociationInfo.SupportedTypes array, it is recommended
    /// that the application associate itself with all extensions simultaneously. The AssociationManager exists to
    /// provide such functionality.
    /// </remarks>
    public class AssociationManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationManager"/> class.
        /// </summary>
        public AssociationManager()
        {
        }

        /// <summary>
        /// Checks weather an association exists for an application to the specified file extensions.
        /// </summary>
        /// <param name="progId">The ProgID of the proposed association.</param>
        /// <param name="extensions">An array of file extensions to check.</param>
        /// <returns>An array of file extensions that need to be associated.</returns>
        public string[] CheckAssociation(string progId, params string[] extensions)
        {
            // Collects the extensions that have no association or point to another ProgID. The
            // comparison is ordinal and case-sensitive, duplicates in the input are reported
            // twice, and an empty input gives an empty array.
            List<string> extList = new List<string>();

            foreach (string extension in extensions)
            {
                FileAssociationInfo fai = new FileAssociationInfo(extension);
                
                if (!fai.Exists || fai.ProgID != progId)
                {
                    extList.Add(extension);
                }
            }

            return extList.ToArray();
        }

        /// <summary>
        /// Associates the specified ProgID with the given executable and file extensions.
        /// </summary>
        /// <param name="progId">The ProgID to associate.</param>
        /// <param name="executablePath">The executable to associate with the given ProgID.</param>
        /// <param name="extensions">An array of file extensions to associate with the given ProgID.</param>
        public void Associate(string progId, string executablePath, params string[] extensions)
        {
            // Extensions are written before the ProgID key is ensured, so for a moment they can
            // point to a ProgID that has no key yet.
            foreach (string extension in extensions)
            {
                FileAssociationInfo fliAssoc = new FileAssociationInfo(extension);

                if (!fliAssoc.Exists)
                {
                    fliAssoc.Create(progId);
                }

                // Assigned unconditionally so that an extension already tied to a different ProgID
                // is taken over.
                fliAssoc.ProgID = progId;
            }

            ProgramAssociationInfo progAssoc = new ProgramAssociationInfo(progId);

            if (!progAssoc.Exists)
            {
                progAssoc.Create();
            }

            // Runs even when the ProgID already existed, not only for a newly created one.
            progAssoc.AddVerb(new ProgramVerb("open", executablePath, true));
        }

        /// <summary>
        /// Associates the specified ProgID with the given file extensions.
        /// </summary>
        /// <param name="progId">The ProgID to associate.</param>
        /// <param name="extensions">An array of file extensions to associate with the given ProgID.</param>
        public void Associate(string progId, params string[] extensions)
        {
            // Unlike the overload with an executable path, this creates no ProgID key and no open
            // verb; the ProgID must be registered separately.
            foreach (string extension in extensions)
            {
                FileAssociationInfo fliAssoc = new FileAssociationInfo(extension);

                if (!fliAssoc.Exists)
                {
                    fliAssoc.Create(progId);
                }

                fliAssoc.ProgID = progId;
            }
        }                
    }
}
