/*
 * Hands out DSKeys that share one high number, with low numbers 0, 1, 2 and so on in call order.
 */
using System;

namespace IxtaLia
{
    public class DSKeyGenerator
    {
        private const long m_cNOHIGHNUMYET = -1;
        private long m_nHighNumber = m_cNOHIGHNUMYET, m_nNextFreeLowNumber = 0;
        public DSKeyGenerator(long nHighNum)
        {
            if (nHighNum < 0)
            {
                throw new Exception("The high number cannot be negative.");
            }

            m_nHighNumber = nHighNum;
        }

        public DSKey GetNewKey()
        {
            DSKey oKey = new DSKey(m_nNextFreeLowNumber, m_nHighNumber);

            // The counter advances only after the key is built, so the first key gets low number
            // zero.
            m_nNextFreeLowNumber++;
            return oKey;
        }

        public long HighNumber
        {
            get { return m_nHighNumber; }
            // A new high number affects only later keys, and the low counter does not reset.
            set { m_nHighNumber = value; }
        }
    }

}
