/*
 * Holds a server name and its parent folder DN as a serializable value type.
 */
namespace Dravenor.Utilities.Obrotro.Object_Types
{
    [System.Serializable]
    public struct XAServer
    {
        public string ServerName;
        public string ParentFolderDN;
    }
}
