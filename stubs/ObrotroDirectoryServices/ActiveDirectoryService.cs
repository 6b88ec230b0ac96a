// Stand-in for the directory search service of the maker's directory library
// (Obrotro.DirectoryServices): finds objects in the current domain through System.DirectoryServices.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Obrotro.DirectoryServices.ActiveDirectory;

namespace Obrotro.DirectoryServices
{
    public class ActiveDirectoryService : IDisposable
    {
        private readonly DirectoryEntry _root = new DirectoryEntry();

        public IEnumerable<ActiveDirectoryObject> Find(ActiveDirectorySearchRequest request)
        {
            var found = new List<ActiveDirectoryObject>();
            using (var searcher = new DirectorySearcher(_root, request.Filter, new[] { "name", "canonicalName", "objectGUID", "objectClass" }))
            using (var results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    var item = result.Properties["objectClass"].Contains("organizationalUnit") ? new ActiveDirectoryOu() : new ActiveDirectoryObject();
                    item.Name = First(result, "name") as string;
                    item.Cn = First(result, "canonicalName") as string ?? string.Empty;
                    item.Id = First(result, "objectGUID") is byte[] guid ? new Guid(guid).ToString() : string.Empty;
                    found.Add(item);
                }
            }
            return found;
        }

        private static object First(SearchResult result, string property) =>
            result.Properties[property].Count > 0 ? result.Properties[property][0] : null;

        public void Dispose()
        {
            _root.Dispose();
        }
    }
}
