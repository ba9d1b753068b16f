// Stand-in for the brochure decryption of the shared security library, compiled into the report
// library. The brochures stay encrypted: it writes no decoder and refuses every call.
using System;

namespace Bralerio.Shared
{
    public class Security
    {
        public void DecryptFile256(string key, string source, string destination)
        {
            throw new NotSupportedException("Brochure decryption is not available in this build.");
        }
    }
}
