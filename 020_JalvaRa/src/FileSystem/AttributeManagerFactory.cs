/*
 * Picks the platform's file-timestamp implementation: when CommonUtils.IsMono is true it builds
 * the Mono class, otherwise the Windows one, as a new instance on every call.
 */
using System.Security.AccessControl;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;
using WIN = JalvaRa.FileSystem.Windows;
using MONO = JalvaRa.FileSystem.Mono;

namespace JalvaRa.FileSystem
{
    public class AttributeManagerFactory
    {
        /// <summary>
        /// The private constructor means the class is used only through its static method.
        /// </summary>
        private AttributeManagerFactory()
        {
        }
        public static IAttributeManager CreateAttributeManager()
        {
            if (CommonUtils.IsMono == true)
            {
                return new MONO.AttributeManager();
            }
            
            return new WIN.AttributeManager();
        }
    }
}
