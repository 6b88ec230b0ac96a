// Stands in for the SID helpers of the maker's SDK utilities (Obrotro.Fma.Sdk.Utilities), which are
// not in the repo: the machine's virtual account SID in non-domain-joined mode, built from its host id.
using System;

namespace Obrotro.Fma.Sdk.Utilities
{
    public static class Sids
    {
        public static readonly VirtualSid ComputerAccountVirtualSid = new VirtualSid("S-1-5-21");

        public sealed class VirtualSid
        {
            private readonly string _prefix;

            public VirtualSid(string prefix)
            {
                _prefix = prefix;
            }

            /// <summary> The prefix followed by the id's four 32-bit parts as sub-authorities. </summary>
            public string ToSid(Guid id)
            {
                var bytes = id.ToByteArray();
                var sid = _prefix;
                for (int i = 0; i < 16; i += 4)
                {
                    sid += "-" + BitConverter.ToUInt32(bytes, i);
                }
                return sid;
            }
        }
    }
}
