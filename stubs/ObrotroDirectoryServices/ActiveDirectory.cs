// Stand-in for the search request and result types of the maker's directory library
// (Obrotro.DirectoryServices.ActiveDirectory).
namespace Obrotro.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectorySearchRequest
    {
        /// <summary>
        /// An LDAP filter; the library's short form "(GUID=...)" stands for objectGUID.
        /// </summary>
        public ActiveDirectorySearchRequest(string filter)
        {
            Filter = filter.Replace("(GUID=", "(objectGUID=");
        }

        public string Filter { get; }
    }

    public class ActiveDirectoryObject
    {
        public string Name { get; set; }

        /// <summary>
        /// The object's GUID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The canonical name, e.g. "corp.example/Sales/Emea".
        /// </summary>
        public string Cn { get; set; }
    }

    public class ActiveDirectoryOu : ActiveDirectoryObject
    {
    }
}
