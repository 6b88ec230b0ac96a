/*
 * Contract for setting folder permissions, reverting a folder to inherited ones, or obtaining a
 * disposable handle from GuaranteeFolderPermissions.
 */
using System;

namespace JalvaRa.FileSystem
{
	public interface IPermissionManager
	{
		bool RevertToInheritedPermissions(string directoryPath);
		bool SetFolderPermissions(Permissions permissions, string directoryPath);
		IDisposable GuaranteeFolderPermissions(Permissions permissions, string directoryPath, bool autoRelease = true);
	}
}
