/*
 * Migration outcome codes: zero means success, and each negative value names another outcome.
 */
using System;


namespace JalvaRa.PersonalFolderRedesign
{
    public enum MigrationResult
    {
        Success = 0,
        FileInUse = -1,
        PathTooLong = -2,
        Exception = -3,
        AlreadyComplete = -4
    }
}
