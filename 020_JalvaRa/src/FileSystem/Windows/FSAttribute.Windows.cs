/*
 * Reads and sets a file's creation and last-write times with System.IO.File, taking and returning
 * DateTime ticks, the same units the Mono class uses.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;

namespace JalvaRa.FileSystem.Windows
{
    public class AttributeManager : IAttributeManager
    {

        public AttributeManager()
        {
        }

        public void SetCreationTimeUtc(string path, long creationTimeUtc)
        {
            // Keeps full tick precision; a value outside DateTime's range makes the DateTime
            // constructor throw ArgumentOutOfRangeException.
            System.IO.File.SetCreationTimeUtc(path, new System.DateTime(creationTimeUtc));
        }


        public void SetLastWriteTimeUtc(string path, long lastWriteTimeUtc)
        {
            System.IO.File.SetLastWriteTimeUtc(path, new System.DateTime(lastWriteTimeUtc));
        }


        public long GetCreationTimeUtc(string path)
        {
            return System.IO.File.GetCreationTimeUtc(path).Ticks;
        }


        public long GetLastWriteTimeUtc(string path)
        {
            return System.IO.File.GetLastWriteTimeUtc(path).Ticks;
        }
    }
}
