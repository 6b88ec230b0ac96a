/*
 * Carries the details of a file being checked (path, hash, version, name, product and publisher),
 * which each condition's MatchFile compares against its own rule data.
 */
using System;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    public class FileMatchInfo
    {
       public FileMatchInfo()
       {
       }

       [DataMember]
       public string Path { get; set; }

       [DataMember]
       public FileHash Hash { get; set; }

       [DataMember]
       public string Version { get; set; }

       [DataMember]
       public string Name { get; set; }

       [DataMember]
       public string Product { get; set; }
   
       [DataMember]
       public string Publisher { get; set; }
    }
}
