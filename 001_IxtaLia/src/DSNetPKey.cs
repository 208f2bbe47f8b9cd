using System;

namespace IxtaLia
{
    /// <summary>
    /// The key every entity, zone and item is stored and sent under: the socket id of the peer
    /// that made it (high number) and that peer's running count (low number). Unlike DSKey it
    /// takes -1, -1 for "no key yet", and its text, "high,low" as DSKey writes it, is what the
    /// game's lists are keyed by.
    /// </summary>
    public class DSNetPKey
    {
        #region Variables

        private long m_nHighNumber = -1;
        private long m_nLowNumber = -1;

        #endregion

        #region Constructor

        public DSNetPKey(long nHighNum, long nLowNum)
        {
            m_nHighNumber = nHighNum;
            m_nLowNumber = nLowNum;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The key as a DSSerialize: high number at 0, low number at 1.
        /// </summary>
        public DSSerialize Serialize()
        {
            DSSerialize oSerialize = new DSSerialize();

            oSerialize.Set(0, m_nHighNumber);
            oSerialize.Set(1, m_nLowNumber);

            return oSerialize;
        }

        public void DeSerialize(DSSerialize oSerialize)
        {
            m_nHighNumber = oSerialize.GetLong(0);
            m_nLowNumber = oSerialize.GetLong(1);
        }

        #endregion

        #region Comparison

        public override string ToString()
        {
            return m_nHighNumber.ToString() + "," + m_nLowNumber.ToString();
        }

        /// <summary>
        /// Keys are compared by value, since each Location or Zone read off the network holds its
        /// own copy of the key.
        /// </summary>
        public static bool operator ==(DSNetPKey oFirst, DSNetPKey oSecond)
        {
            if ((object)oFirst == null || (object)oSecond == null)
            {
                return ((object)oFirst == (object)oSecond);
            }

            return (oFirst.m_nHighNumber == oSecond.m_nHighNumber && oFirst.m_nLowNumber == oSecond.m_nLowNumber);
        }

        public static bool operator !=(DSNetPKey oFirst, DSNetPKey oSecond)
        {
            return !(oFirst == oSecond);
        }

        #endregion

        #region Properties

        public long HighNumber
        {
            get { return m_nHighNumber; }
        }

        public long LowNumber
        {
            get { return m_nLowNumber; }
        }

        #endregion
    }
}
