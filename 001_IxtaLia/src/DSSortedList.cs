using System;

namespace IxtaLia
{

    /// <summary>
    /// Extends the SortedList class.  While C# does not
    /// allow you to overload members by return type 
    /// alone, it does let you Hide members from a base type.
    /// Note the word "Hide", unlike in C++, where all 
    /// of the overloaded members from the base type would
    /// still appear in a derived class.  In addition,
    /// these hides all customizations to Sorted List to 
    /// include Serialization and DeSerialization as well as
    /// a Clone function.
    /// </summary>
	[Serializable()]
    public class DSSortedList : System.Collections.SortedList
    {
        /// <summary>
        /// Marks the end of each field in the text form, so a key or serialized value that contains
        /// it will split wrongly when read back.
        /// </summary>
        private const string m_cSEP = "[@SL^]";

        /// <summary>
        /// Constructor. Passes call to base class.
        /// </summary>
        public DSSortedList()
        {
        }

        /// <summary>
        /// Hides the SortedList add method with one
        /// that accepts only a key and puts null for
        /// the value.
        /// </summary>
        /// <param name="oKey">The key to add.</param>
        public void Add(object oKey)
        {
            try
            {
                // The key is stored as its text, so entries sort by string order ("10" before
                // "9"). A key whose text is already present makes the base Add throw.
                this.Add(oKey.ToString(), null);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSSortedList.Add Failed.", oException);
            }
        }

        /// <summary>
        /// Gets a value by its key and attempts
        /// first to do a binary search by the key.
        /// </summary>
        /// <param name="oKey">The key to look for.</param>
        /// <returns>The value.</returns>
        public object GetByKey(object oKey)
        {
            object oReturn = null;
            int nIndex;
            try
            {
                try
                {
                    // The binary search can throw when the given key cannot be compared with the
                    // stored keys. The catch then falls back to a linear scan that matches on
                    // text.
                    nIndex = this.IndexOfKey(oKey);
                    if (nIndex != -1)
                    {
                        // A stored null value comes back looking the same as a missing key.
                        return GetByIndex(nIndex);
                    }
                }
                catch
                {
                    foreach (System.Collections.DictionaryEntry oEntry in this)
                    {
                        if (oEntry.Key.ToString().Equals(oKey.ToString()))
                        {
                            oReturn = oEntry.Value;
                            break;
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.SortedList.GetByKey Failed.", oException);
            }
            return oReturn;
        }
        
        /// <summary>
        /// Serialize this object into a string.
        /// </summary>
        /// <returns>The serialized list.</returns>
        public string Serialize()
        {
            string sResults = "";
            
            try
            {
                foreach (System.Collections.DictionaryEntry oEntry in this)
                {
                        // Each entry writes three fields: value type name (empty for a null value),
                        // key text, serialized value.
                        sResults = sResults + (oEntry.Value == null ? "" : oEntry.Value.GetType().ToString()) + m_cSEP +
                        oEntry.Key.ToString() + m_cSEP +
                        DSMisc.Serialize(oEntry.Value) + m_cSEP;
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.SortedList.Serialize Failed.  Object may not have a Serialize function.", oException);
            }
            return sResults;
        }
        /// <summary>
        /// DeSerialize a string into this object.
        /// Note that this does not clear out the object.
        /// </summary>
        /// <param name="sObject">Object to DeSerialize.</param>
        public void DeSerialize(string sObject)
        {
            string[] sParsedString = null;
            string sKey = null;
            object oObject = null;

            try
            {
                sParsedString = DSMisc.Split(sObject, m_cSEP);
                if (sParsedString.Length > 0)
                {
                    // The loop steps one record, three fields, at a time. The bound stops before
                    // the piece that follows the final separator. The type name field is read past
                    // but not used.
                    for (int i = 0; i < sParsedString.Length - 1; i += 3)
                    {
                        sKey = sParsedString[i + 1];
                        // Removing first lets a key already in the list be replaced instead of
                        // making Add throw. Entries not named in the text are kept.
                        this.Remove(sKey);
                        oObject = DSMisc.DeSerialize(sParsedString[i + 2]);
                        this.Add(sKey, oObject);
                    }
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.SortedList.DeSerialize Failed.  Object may not have a DeSerialize function.", oException);
            }
        }

        /// <summary>
        /// Clone this object and all of its children, but not their children.
        /// </summary>
        /// <returns>The clone of this list.</returns>
        public DSSortedList Clone()
        {
            // Keys and values are shared with this list, not copied.
            DSSortedList oNewSortedList = new DSSortedList();
            for (int i = 0; i < this.Count; i++)
            {
                oNewSortedList.Add(this.GetKey(i), this.GetByIndex(i));

            }
            return oNewSortedList;
        }
    }
}
