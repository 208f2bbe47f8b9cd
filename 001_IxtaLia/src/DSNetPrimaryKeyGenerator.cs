using System;

namespace IxtaLia
{
    /// <summary>
    /// Hands out the DSNetPKeys of one peer: DSKeyGenerator's count under the peer's socket id.
    /// Empty is the socket id used before the peer has joined a session.
    /// </summary>
    public class DSNetPrimaryKeyGenerator : DSKeyGenerator
    {
        public static readonly long Empty = 0;

        public DSNetPrimaryKeyGenerator(long nSocketID) : base(nSocketID)
        {
        }

        public DSNetPKey GetNewPrimarykey()
        {
            DSKey oKey = GetNewKey();

            return new DSNetPKey(oKey.HighNumber, oKey.LowNumber);
        }
    }
}
