/*
 * Copies a registry key, with all its values and subkeys, to a sibling key under the same parent,
 * and renames a key by copying it and then deleting the source tree. CopyKey opens the source and
 * creates the destination, then RecurseCopyKey walks the tree depth-first. The caller therefore
 * needs full-control access to the source and write access under the parent.
 */
using Microsoft.Win32;
using System.Security.AccessControl;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public class RegistryUtilities
    {
        public RegistryUtilities()
        {
        }

        /// <summary>
        /// Returns true whenever it does not throw. If the source is missing, CopyKey returns false
        /// and DeleteSubKeyTree then throws, so nothing is copied or deleted.
        /// </summary>
        public bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {

            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;

        }

        public bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {

            //Open the sourceKey we are copying from
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (sourceKey == null)
                return false;

            //Create new key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

            RecurseCopyKey(sourceKey, destinationKey);

            return true;
        }

        void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // DoNotExpandEnvironmentNames keeps %VAR% text unexpanded, and SetValue with the
                // kind that was read stores it back as the same type.
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey on destination 
            //Call myself 
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
    }
}
