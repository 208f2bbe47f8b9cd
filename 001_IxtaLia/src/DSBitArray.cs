using System;
using System.Collections;

namespace IxtaLia
{
    /// <summary>
    /// The growable bit store DSSerialize packs its values into. Length counts the bits written so
    /// far (the constructor's number only reserves room). Numbers are written most significant bit
    /// first; the bits go eight to a byte, bit 0 of the store being the low bit of byte 0, the same
    /// order BitArray.CopyTo gives, so the string and byte array forms read back alike.
    /// </summary>
    public class DSBitArray
    {
        #region Variables

        private BitArray m_oBits = null;
        private int m_nLength = 0;
        private object m_oSourceEntity = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Makes an empty store with room for nCapacity bits.
        /// </summary>
        public DSBitArray(int nCapacity)
        {
            m_oBits = new BitArray(Math.Max(nCapacity, 8));
        }

        #endregion

        #region Bit Access

        /// <summary>
        /// Reads a bit; a bit past the end reads as false.
        /// </summary>
        public bool Get(int nPos)
        {
            return (nPos < m_nLength && m_oBits[nPos]);
        }

        /// <summary>
        /// Writes a bit, growing the store when the bit is past its end.
        /// </summary>
        public void Set(int nPos, bool bValue)
        {
            if (nPos >= m_oBits.Length)
            {
                m_oBits.Length = Math.Max(nPos + 1, m_oBits.Length * 2);
            }
            if (nPos >= m_nLength)
            {
                m_nLength = nPos + 1;
            }
            m_oBits[nPos] = bValue;
        }

        /// <summary>
        /// Inserts nCount cleared bits at nPos, moving the bits from there on up.
        /// </summary>
        public void Insert(int nPos, int nCount)
        {
            BitArray oNewBits = new BitArray(m_nLength + nCount);

            for (int i = 0; i < m_nLength; i++)
            {
                oNewBits[(i < nPos) ? i : i + nCount] = m_oBits[i];
            }
            m_oBits = oNewBits;
            m_nLength += nCount;
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Writes the low nNumBits bits of nValue at nPos, most significant first.
        /// </summary>
        public static void ConvertIntToBitArray(DSBitArray oBits, int nPos, int nNumBits, long nValue)
        {
            for (int i = 0; i < nNumBits; i++)
            {
                oBits.Set(nPos + i, ((nValue >> (nNumBits - 1 - i)) & 1) == 1);
            }
        }

        /// <summary>
        /// Reads back nNumBits bits at nPos written by ConvertIntToBitArray.
        /// </summary>
        public static long ConvertBitArrayToInt(DSBitArray oBits, int nPos, long nNumBits)
        {
            long nValue = 0;

            for (int i = 0; i < nNumBits; i++)
            {
                nValue = (nValue << 1) | (oBits.Get(nPos + i) ? 1L : 0L);
            }

            return nValue;
        }

        /// <summary>
        /// Packs the bits into a string of one character (0 to 255) per byte.
        /// </summary>
        public static string ConvertBitArrayToString(DSBitArray oBits)
        {
            byte[] baBytes = new byte[(oBits.Length + 7) / 8];
            char[] caChars = new char[baBytes.Length];

            oBits.InternalBitArray.CopyTo(baBytes, 0);
            for (int i = 0; i < baBytes.Length; i++)
            {
                caChars[i] = (char)baBytes[i];
            }

            return new string(caChars);
        }

        /// <summary>
        /// The number of bits needed to write nValue (0 needs none). For example 5 needs 3.
        /// </summary>
        public static int GetNumberOfBitsUsedIn(long nValue)
        {
            int nBits = 0;

            while (nValue > 0)
            {
                nBits++;
                nValue >>= 1;
            }

            return nBits;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The number of bits in the store.
        /// </summary>
        public int Length
        {
            get { return m_nLength; }
        }

        /// <summary>
        /// The bits as a BitArray of exactly Length bits.
        /// </summary>
        public BitArray InternalBitArray
        {
            get
            {
                if (m_oBits.Length != m_nLength)
                {
                    m_oBits.Length = m_nLength;
                }
                return m_oBits;
            }
        }

        /// <summary>
        /// The serialized string (one character per byte) or byte array to read from; setting it
        /// fills the store with its bits.
        /// </summary>
        public object SourceEntity
        {
            get { return m_oSourceEntity; }
            set
            {
                string sSource = value as string;
                byte[] baSource = value as byte[];

                m_oSourceEntity = value;
                if (sSource != null)
                {
                    baSource = new byte[sSource.Length];
                    for (int i = 0; i < sSource.Length; i++)
                    {
                        baSource[i] = (byte)sSource[i];
                    }
                }
                m_oBits = new BitArray(baSource);
                m_nLength = m_oBits.Length;
            }
        }

        #endregion
    }
}
