/*
 * Defines a two-part key that is ordered first by its high number and then by its low number. The
 * same type serves as its own comparer and as a comparable value. Equality and hashing both follow
 * that comparison, so keys with equal parts match in sorted or hashed collections.
 */
using System;
using System.Collections;

namespace IxtaLia
{

    public class DSKey : IComparer, IComparable
    {
        private const long m_cNOHIGHNUMYET = -1;
        private long m_nLowNumber = 0;
        private long m_nHighNumber = m_cNOHIGHNUMYET;
        /// <summary>
        /// Rejects a negative high number, so the -1 placeholder cannot be set through here; the
        /// low number may be any value.
        /// </summary>
        public DSKey(long nLowNum, long nHighNum)
        {
            if (nHighNum < 0)
            {
                throw new Exception("The high number cannot be negative.");
            }

            m_nHighNumber = nHighNum;
            m_nLowNumber = nLowNum;
        }

        public long HighNumber
        {
            get { return m_nHighNumber; }
            set { m_nHighNumber = value; }
        }
        public long LowNumber
        {
            get { return m_nLowNumber; }
            set { m_nLowNumber = value; }
        }

        public override string ToString()
        {
            // High comes first, so high 3 and low 7 give "3,7".
            return m_nHighNumber.ToString() + "," + m_nLowNumber.ToString();
        }

        /// <summary>
        /// A null argument or any object that is not exactly a DSKey makes CompareTo throw, instead
        /// of returning false.
        /// </summary>
        public override bool Equals(object oFirstObject)
        {
            return CompareTo(oFirstObject) == 0;
        }

        public override int GetHashCode()
        {
            // Keys with equal parts always produce the same hash, which keeps hashing consistent
            // with Equals.
            return m_nHighNumber.GetHashCode() ^ (m_nLowNumber.GetHashCode() * 31);
        }


        public int CompareTo(object oFirstObject)
        {
            int nReturn = 0;
            DSKey oKey = null;

            // The check is for the exact type, so subclasses of DSKey are rejected too.
            if (oFirstObject.GetType() != typeof(DSKey))
            {
                throw new Exception("Unable to compare DSKey against any type but a DSKey.");
            }


            oKey = (DSKey)oFirstObject;
            // High numbers decide first and low numbers only break ties, so (high 2, low 9) sorts
            // before (high 3, low 0).
            if (HighNumber < oKey.HighNumber)
            {
                nReturn = -1;
            }
            else if (HighNumber > oKey.HighNumber)
            {
                nReturn = 1;
            }
            else if (HighNumber == oKey.HighNumber)
            {
                if (LowNumber < oKey.LowNumber)
                {
                    nReturn = -1;
                }
                else if (LowNumber > oKey.LowNumber)
                {
                    nReturn = 1;
                }
                else if (LowNumber == oKey.LowNumber)
                {
                    nReturn = 0;
                }
            }

            return nReturn;
        }

        public int Compare(object oFirstObject, object oObjectToCompare)
        {
            DSKey oKey = null;
            int nReturn = 0;

            if (oFirstObject.GetType() != typeof(DSKey))
            {
                throw new Exception("Unable to compare DSKey against any type but a DSKey.");
            }

            oKey = (DSKey)oFirstObject;

            // The first argument is type-checked here and the second inside CompareTo. The result
            // is the first key's order relative to the second.
            nReturn = oKey.CompareTo(oObjectToCompare);

            return nReturn;
        }
    }


}
