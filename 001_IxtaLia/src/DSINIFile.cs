using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
	/// <summary>
	/// Summary description for INIFile.
	/// </summary>
    public class DSINIFile
    {
        // ****************************************************************************
        // Class Attributes
        // ****************************************************************************
        private const string m_cVERSION_10 = "IxtaLia INI v1.0";
        /// <summary>
        /// Only v1.1 is ever written, and the Version property reports it. v1.0 is kept so older
        /// flat files can still be read.
        /// </summary>
        private const string m_cVERSION_11 = "IxtaLia INI v1.1";
        /// <summary>
        /// Top-level store. A value is either a string or a DSSortedList holder that maps cluster
        /// names to their own DSSortedList of entries.
        /// </summary>
        private DSSortedList m_oValues = new DSSortedList();
        private string m_sFileName = "";

        // ****************************************************************************
        // Class Constructors
        // ****************************************************************************
        public DSINIFile()
        {
            // Default constructor... this won't do much since the class was
            // created without specifying a file.  The user must invoke OpenINIFile
            // to manually bring in a file.
        }

        // ****************************************************************************
        // Public Methods
        // ****************************************************************************
        public bool IsKeyDefined(string sKey)
        {
            bool bResult = false;

            bResult = IsKeyDefined(m_oValues, sKey);

            return (bResult);
        }

        public bool IsKeyDefined(DSSortedList oCluster, string sKey)
        {
            bool bResult = false;

            // Look for key
            bResult = oCluster.ContainsKey(sKey);

            return (bResult);
        }

        public void AddKey(string sKey, string sValue)
        {
            // Starting cluster is top level cluster
            AddKey(m_oValues, sKey, sValue);
        }

        /// <summary>
        /// Replaces any existing entry under the key, so a key never holds two values at this
        /// level.
        /// </summary>
        public void AddKey(DSSortedList oStartingCluster, string sKey, string sValue)
        {
            // Add new value if it already exists then remove the previous value first
            if (IsKeyDefined(oStartingCluster, sKey) == true)
            {
                RemoveKey(oStartingCluster, sKey);
            }

            // Add it
            oStartingCluster.Add(sKey, sValue);
        }

        public DSSortedList AddCluster(string sClusterKey)
        {
            // Starting cluster is top level cluster
            return (AddCluster(m_oValues, sClusterKey));
        }

        /// <summary>
        /// The new empty cluster is returned so the caller can fill it directly, because the stored
        /// reference is the same object.
        /// </summary>
        public DSSortedList AddCluster(DSSortedList oStartingCluster, string sClusterKey)
        {
            DSSortedList oCluster = new DSSortedList();

            // Add cluster with key
            oStartingCluster.Add(sClusterKey, oCluster);

            return (oCluster);
        }

        public void RemoveKey(string sKey)
        {
            // Starting cluster is top level cluster
            RemoveKey(m_oValues, sKey);
        }

        public void RemoveKey(DSSortedList oStartingCluster, string sKey)
        {
            // Look for key
            if (IsKeyDefined(oStartingCluster, sKey) == true)
            {
                // Remove it
                oStartingCluster.Remove(sKey);
            }
        }

        public string GetValueForKey(string sKey)
        {
            string sResult = "";

            // Default to no error value
            sResult = GetValueForKey(sKey, "");

            return (sResult);
        }

        public string GetValueForKey(string sKey, string sValueIfKeyNotFound)
        {
            string sResult = "";

            // Look for key
            if (IsKeyDefined(sKey) == true)
            {
                // Found it so get value returned from key
                sResult = ((string)(m_oValues.GetByKey(sKey)));
            }
            else
            {
                sResult = sValueIfKeyNotFound;
            }

            return (sResult);
        }

        public string GetValueForKey(DSSortedList oStartingCluster, string sKey)
        {
            string sResult = "";

            // Default to no error value
            sResult = GetValueForKey(oStartingCluster, sKey, "");

            return (sResult);
        }

        public string GetValueForKey(DSSortedList oStartingCluster, string sKey, string sValueIfKeyNotFound)
        {
            string sResult = "";

            // Look for key
            if (IsKeyDefined(oStartingCluster, sKey) == true)
            {
                // Found it so get value returned from key
                sResult = ((string)(oStartingCluster.GetByKey(sKey)));
            }
            else
            {
                sResult = sValueIfKeyNotFound;
            }

            return (sResult);
        }

        /// <summary>
        /// Looks up a cluster inside a top-level group. A missing group throws, but a missing key
        /// inside a found group returns null.
        /// </summary>
        public DSSortedList GetClusterForKey(string sClusterGroup, string sClusterKey)
        {
            DSSortedList oValue = null;
            DSSortedList oValue2 = null;

            // Look for key
            oValue = GetClusterForKey(m_oValues, sClusterGroup);
            if (oValue != null)
            {
                // Found it so get cluster returned from key
                oValue2 = GetClusterForKey(oValue, sClusterKey);
            }
            else
            {
                throw (new Exception("No cluster found for key <" + sClusterKey + ">."));
            }

            return (oValue2);
        }

        /// <summary>
        /// Returns null when the key is absent and throws when the key holds a plain string. The
        /// check compares the type name, so any other stored type reaches the cast.
        /// </summary>
        public DSSortedList GetClusterForKey(string sClusterKey)
        {
            object oKeyVal = null;
            DSSortedList oValue = null;

            // Look for key
            if (IsKeyDefined(m_oValues, sClusterKey) == true)
            {
                oKeyVal = m_oValues.GetByKey(sClusterKey);

                // Found it so get cluster returned from key
                if (oKeyVal.GetType().ToString() != "System.String")
                {
                    oValue = ((DSSortedList)(oKeyVal));
                }
                else
                {
                    throw (new Exception("Key <" + sClusterKey + "> returned an object of type <" + oKeyVal.GetType().ToString() + "> not a cluster type."));
                }
            }

            return (oValue);
        }

        public DSSortedList GetClusterForKey(DSSortedList oStartingCluster, string sClusterKey)
        {
            object oKeyVal = null;
            DSSortedList oValue = null;

            // Look for key
            if (IsKeyDefined(oStartingCluster, sClusterKey) == true)
            {
                oKeyVal = oStartingCluster.GetByKey(sClusterKey);

                // Found it so get cluster returned from key
                if (oKeyVal.GetType().ToString() != "System.String")
                {
                    oValue = ((DSSortedList)(oKeyVal));
                }
                else
                {
                    throw (new Exception("Key <" + sClusterKey + "> returned an object of type <" + oKeyVal.GetType().ToString() + "> not a cluster type."));
                }
            }

            return (oValue);
        }

        public void OpenINIFile(string sFileName)
        {
            OpenINIFile(sFileName, true);

            return;
        }

        /// <summary>
        /// Clears the current settings before reading. When the file does not exist the settings
        /// stay empty and nothing is read or written here, whatever the flag says.
        /// </summary>
        public void OpenINIFile(string sFileName, bool bCreateFileIfNotFound)
        {
            StreamReader sr = null;

            // Line read from INI file
            string sLine = "";

            m_sFileName = sFileName;

            // Start with empty strings
            m_oValues.Clear();

            // Did the file exist where expected?
            if (File.Exists(sFileName) == true)
            {
                // open file for read
                sr = new StreamReader(sFileName);

                // Read first line to check INI file version
                sLine = sr.ReadLine();
                // The first line must match a version header exactly. Any other text, including
                // surrounding whitespace, is rejected.
                if (sLine.Equals(m_cVERSION_10) == true)
                {
                    ReadINIFile_v10(sr);
                }
                else if (sLine.Equals(m_cVERSION_11) == true)
                {
                    ReadINIFile_v11(sr);
                }
                else
                {
                    throw (new Exception("File is not a ini file"));
                }
                sr.Close();
            }

            return;
        }

        /// <summary>
        /// Flat format with one "key,value" pair per line and no clusters, comments or escapes.
        /// Each line must split into at least two parts.
        /// </summary>
        private void ReadINIFile_v10(StreamReader oStream)
        {
            string sLine = "";
            string[] sKeyValPair = null;

            // Read first data line
            sLine = oStream.ReadLine();
            while (sLine != null)
            {
                // Split line read into 2 strings 1) the key 2) the value
                sKeyValPair = DSMisc.Split(sLine, ",");

                // Add the keys to the collection
                m_oValues.Add(sKeyValPair[0], sKeyValPair[1]);

                // Read next data line
                sLine = oStream.ReadLine();
            }

            oStream.Close();
            return;
        }

        /// <summary>
        /// Replaces m_oValues with the loaded tree. The top level is read with bInCluster false, so
        /// blank lines there do not stop the read.
        /// </summary>
        private void ReadINIFile_v11(StreamReader oStream)
        {
            // Start loading the cluster at the top level... it is a recursive routine
            // so clusters 
            m_oValues = LoadClusterRecursively(oStream, null, false);

            return;
        }

        /// <summary>
        /// Reads lines until the end of the stream, or, when bInCluster is true, until the first
        /// line that is not a comment or a pair, which closes the cluster.
        /// </summary>
        public DSSortedList LoadClusterRecursively(StreamReader oStream, DSSortedList oStartingCluster, bool bInCluster)
        {
            DSSortedList oLocalData = new DSSortedList();
            DSSortedList oClusterData = null;
            DSSortedList oParentClusterData = null;
            int nIndex = -1;
            string sClusterName = "";

            string sLine = "";
            string sKeyName = "";
            string[] sKeyValPair = null;

            // If a starting cluster was specified then load into it
            if (oStartingCluster != null)
            {
                oLocalData = oStartingCluster;
            }

            // Read first data line
            sLine = oStream.ReadLine();
            while (sLine != null)
            {
                // Split line read into 2 strings 1) the key 2) the value
                sKeyValPair = DSMisc.Split(sLine, ",");

                // Comment lines are tested before the pair check, so a "//" line never closes a
                // cluster even though it was already split.
                if (sLine.Length > 1 && sLine.Substring(0, 2) == "//")
                {
                    // Skip comments
                }
                else if (sLine.Length > 0 && sKeyValPair.Length >= 2)
                {
                    // If this is a key that references a key value pair...
                    if (FormatKey(sKeyValPair[1]).Length > 0 && FormatKey(sKeyValPair[1]).Substring(0, 1) == "[" && sKeyValPair[1].Substring(sKeyValPair[1].Length - 1, 1) == "]")
                    {
                        // Before adding the key we need to check to see if it's an 
                        // empty cluster in the collection and if so, we
                        // use it instead of creating a new one... if we create a new one,
                        // we'll blow away any empty clusters

                        // Find it
                        nIndex = oLocalData.IndexOfKey(FormatKey(sKeyValPair[0]));
                        // When the key already holds a cluster holder from an earlier
                        // "key,[other]" line, the holder is reused so both named clusters end up
                        // under the same key.
                        if (nIndex == -1)
                        {
                            // Not found - create a new one
                            oClusterData = new DSSortedList();
                        }
                        else
                        {
                            // Found it.. reuse it
                            oClusterData = ((DSSortedList)(oLocalData.GetByIndex(nIndex)));

                            // Remove the cluster - it will be added again later but the
                            // effect is to rearrange things a little so that the key
                            // falls just after it's partner value
                            // We do this so that when we save the file back out again
                            // things don't pop around
                            oLocalData.RemoveAt(nIndex);
                        }

                        // Found an override local cluster (hence the True param)
                        oParentClusterData = LoadClusterRecursively(oStream, null, true);

                        // Cluster name
                        sClusterName = FormatKey(sKeyValPair[1]);

                        // strip off the brackets
                        sClusterName = sClusterName.Substring(1, sClusterName.Length - 2);

                        // UnEscape
                        sClusterName = UnEscape(sClusterName);

                        // Add the sub cluster to the cluster keyed with it's name
                        oClusterData.Add(sClusterName, oParentClusterData);

                        // Add the cluster to the current cluster
                        sKeyName = sKeyValPair[0];
                        // Unescaping happens before trimming, so an escaped bracket or comma in
                        // the key comes back as a literal character.
                        sKeyName = UnEscape(sKeyName);
                        oLocalData.Add(FormatKey(sKeyName.Replace("\t", "")), oClusterData);
                    }
                    else
                    {
                        // add the keys to the collection
                        // Strip off tabs if any were used
                        sKeyName = UnEscape(sKeyValPair[1]);
                        // Only the value is unescaped here; the key is stripped of tabs and
                        // whitespace but keeps any escape text.
                        oLocalData.Add(FormatKey(sKeyValPair[0].Replace("\t", "")), sKeyName);
                    }
                }
                else
                {
                    // Check to see if the calling process was reading data for a cluster before
                    // exiting... a blank line signifies the end of a cluster
                    if (bInCluster == true)
                    {
                        // Nap time - exit routine
                        break;
                    }
                }

                // Read next data line
                sLine = oStream.ReadLine();
            }

            return (oLocalData);
        }

        /// <summary>
        /// Trims and removes every tab, so the tab indentation written by the saver does not become
        /// part of a key.
        /// </summary>
        private string FormatKey(string sKey)
        {
            string sResult = "";

            // imaging that's an oxymoron... format a key... it's messy :0)
            sResult = sKey.Trim();
            sResult = sResult.Replace("\t", "");

            return (sResult);
        }

        public void SaveINIFile(string sFileName)
        {
            m_sFileName = sFileName;

            // Call later overloaded version to actually do the work
            SaveINIFile();
        }

        /// <summary>
        /// When the first open fails, the file is retried once after pumping messages and waiting
        /// 500 ms. A second failure is thrown with the original as the inner exception.
        /// </summary>
        public void SaveINIFile()
        {
            // On some Vista installs, when you run the editors
            // the save function will fail because the OS decides to write the file,
            // lock it for a few cycles... one cycle later when we are trying to write it
            // we receive an excetpion the file is still locked...
            // this is an attempt to correct that problem while retaining an
            // exception if there is some other prolem that we cannot control

            StreamWriter oFile = null;
            try
            {
                // open file for writing
                oFile = new StreamWriter(m_sFileName, false);
            }
            catch
            {
                // Give the o/s a chance to release it
                Application.DoEvents();
                Thread.Sleep(500);
                try
                {
                    // open file for writing
                    oFile = new StreamWriter(m_sFileName, false);
                }
                catch (Exception oEx)
                {
                    throw (new Exception("SaveINIFile Failed.", oEx));
                }
            }

            // Write file version identifier
            oFile.WriteLine(m_cVERSION_11);

            // Write a nice sentence to describe the file
            oFile.WriteLine("//Blank lines terminate clusters ([]).  This makes these files very space sensitive.  Be careful when you edit them.");
            // The blank line after the comment sits at the top level, where the reader ignores
            // blank lines.
            oFile.WriteLine("");

            // Start writing a the top level... this is a recursive routine so it will navigate
            // the clusters as it goes
            SaveINIFile(m_oValues, oFile, 0);

            // close file
            oFile.Close();
        }

        /// <summary>
        /// Writes string values at this level first and clusters second, so a blank line that
        /// closes a nested cluster cannot cut off later plain values of the parent.
        /// </summary>
        private void SaveINIFile(DSSortedList oCluster, StreamWriter oStream, long nTabsIn)
        {
            string sClusterKey = "";
            string sVarKey = "";
            string sVarValue = "";
            object oObjVarValue = null;
            DSSortedList oClusterCol = null;
            DSSortedList oSubCluster = null;

            // When we started to save the clusters away we saw that some of them
            // were order sensitive, so we now save the values and then
            // we save the clusters

            // Do this twice
            // - first save only the non-cluster values
            // - second save only the cluster values

            for (int p = 0; p < 2; p++)
            {
                // Are we saving clusters yet?  If so skip a space
                // This is needed because multiple levels of metadata can have clusters
                // at there top.  If each level didn't skip a space it would
                // be hard to read.
                if (nTabsIn == 0 && p == 1)
                {
                    // Write a blank link to skip a space
                    oStream.WriteLine("");
                }

                // process each key
                for (int i = 0; i < oCluster.Count; i++)
                {
                    // Get the keyname
                    sVarKey = ((string)(oCluster.GetKey(i)));

                    // Get the value stored underneath the key
                    oObjVarValue = oCluster.GetByIndex(i);

                    // Always make sure special chars are escaped since they
                    // all correspond to reserved chars for the INI files
                    sVarKey = Escape(sVarKey);

                    // Does the cluster contain a string type (not a sub cluster)
                    if (oObjVarValue.GetType().ToString() == "System.String")
                    {
                        // Save value - always escape it
                        sVarValue = ((string)(oObjVarValue));
                        // Escaping keeps reserved characters out of the text, so a value like
                        // "a,b" is written as "a(Escpd_Comma}b" and the comma split still yields
                        // two parts.
                        sVarValue = Escape(sVarValue);
                        if (p == 0)
                        {
                            oStream.WriteLine(DSMisc.Repeat("\t", nTabsIn) + sVarKey + "," + sVarValue);
                        }
                    }
                    else
                    {
                        // Get the subcluster object first
                        if (p == 1)
                        {
                            // Value is a sub cluster
                            oSubCluster = ((DSSortedList)(oObjVarValue));
                            // Each named cluster under one key is written as its own "key,[name]"
                            // line followed by its body, and the reader merges them back under
                            // that key.
                            for (int a = 0; a < oSubCluster.Count; a++)
                            {
                                // Save the subcluster
                                oClusterCol = (DSSortedList)oSubCluster.GetByIndex(a);

                                // Get key for cluster
                                sClusterKey = ((string)(oSubCluster.GetKey(a)));

                                // Always make sure special chars are escaped
                                sClusterKey = Escape(sClusterKey);
                                oStream.WriteLine(DSMisc.Repeat("\t", nTabsIn) + sVarKey + ",[" + sClusterKey + "]");

                                // Save subcluster by recursively calling self
                                SaveINIFile(oClusterCol, oStream, nTabsIn + 1);

                                // Skip a line after cluster
                                oStream.WriteLine("");
                            }
                        }
                    }
                }
            }

            return;
        }


        /// <summary>
        /// Brackets and commas must be replaced, because the reader detects clusters by "[" and "]"
        /// and splits each line on ",".
        /// </summary>
        private string Escape(string sValue)
        {
            // Only supply a couple of escapes
            // You can always add more in the future if you need them

            string sResult = sValue;

            sResult = sResult.Replace("[", "(Escpd_LBrckt)");
            sResult = sResult.Replace("]", "(Escpd_RBrckt)");
            sResult = sResult.Replace(",", "(Escpd_Comma}");
            sResult = sResult.Replace("\n", "(Escpd_CR}");
            sResult = sResult.Replace("\r", "(Escpd_LF}");

            return (sResult);
        }

        /// <summary>
        /// The marker strings here must match the ones in Escape exactly, or values will not
        /// round-trip.
        /// </summary>
        private string UnEscape(string sValue)
        {
            // Only supply a couple of escapes
            // You can always add more in the future if you need them

            string sResult = sValue;

            sResult = sResult.Replace("(Escpd_LBrckt)", "[");
            sResult = sResult.Replace("(Escpd_RBrckt)", "]");
            sResult = sResult.Replace("(Escpd_Comma}", ",");
            sResult = sResult.Replace("(Escpd_CR}", "\n");
            sResult = sResult.Replace("(Escpd_LF}", "\r");

            return (sResult);
        }

        // ****************************************************************************
        // Properties
        // ****************************************************************************
        public string Version
        {
            get
            {
                return m_cVERSION_11;
            }
        }

        public string FileName
        {
            get
            {
                return m_sFileName;
            }
            set
            {
                m_sFileName = value;
            }
        }
    }
}
