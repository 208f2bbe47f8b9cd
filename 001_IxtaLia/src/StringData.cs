/*
 * Holds a single public length counter that starts at zero.
 */
namespace IxtaLia
{
    class StringData
    {
        public long m_nStrLen = 0;
    }
}
