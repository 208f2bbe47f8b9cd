using System;
using System.IO;
using System.Windows.Forms;

namespace IxtaLia
{
    /// <summary>
    /// Carries a progress value from 0 to 1 as a double.
    /// </summary>
    [Serializable()]
    public class DSLoadProgressEventArgs : System.EventArgs
    {
        //
        // ATTRIBUTES
        //
        private double m_nProgress;

        //
        // Default constructor
        //

        public DSLoadProgressEventArgs(double nProgress)
        {
            m_nProgress = nProgress;
        }

        //
        // PROPERTIES
        //

        // Fraction of the load completed
        public double Progress
        {
            get { return m_nProgress; }
            set { m_nProgress = value; }
        }
    }

    public class DSGobFile
    {
        // ****************************************************************************
        // Events
        // ****************************************************************************
        public event EventHandler LoadProgress;
        /// <summary>
        /// The sender is always null, so listeners must rely on the event args alone.
        /// </summary>
        protected void RaiseLoadProgressEvent(double nProgress)
        {
            // Event we are going to raise to pass to parent
            DSLoadProgressEventArgs oEvent = null;

            // Was the event hooked?
            if (LoadProgress != null)
            {
                // Build new event to caller
                oEvent = new DSLoadProgressEventArgs(nProgress);

                // Notify parent
                LoadProgress(null, oEvent);
            }
        }

        // ****************************************************************************
        // Class Attributes
        // ****************************************************************************
        private const string m_cVERSION_11 = "BribeBex Gob File v1.1";
        private const string m_cVERSION_20 = "BribeBex Gob File v2.0";

        /// <summary>
        /// Tables are keyed by TableName, so names must be unique within a file.
        /// </summary>
        private DSSortedList m_oTables = new DSSortedList();
        private string m_sFileName = "";

        // ****************************************************************************
        // Class Constructors
        // ****************************************************************************
        public DSGobFile()
        {
            // Default constructor... this won't do much since the class was
            // created without specifying a file.  The user must invoke LoadGobFile
            // to manually bring in a file... or the AddTable method to populate one
            // table at a time.
        }

        // ****************************************************************************
        // Public Methods
        // ****************************************************************************
        public DSGobTable GetTable(string sTableName)
        {
            // Return requested table
            DSGobTable oTableFound = (DSGobTable)(this.m_oTables.GetByKey(sTableName));

            return (oTableFound);
        }

        public void AddTable(DSGobTable oTable)
        {
            // Add supplied table
            m_oTables.Add(oTable.TableName, oTable);

            return;
        }

        public void RemoveTable(DSGobTable oTable)
        {
            // Remove supplied table
            m_oTables.Remove(oTable.TableName);

            return;
        }

        public void LoadGobFile(string sFileName)
        {
            // With one argument, the file path also serves as the key the resource manager
            // registers it under.
            LoadGobFile(sFileName, sFileName);
            return;
        }

        public void LoadGobFile(string sFileName, string sKey)
        {
            StreamReader oFile = null;

            // Line read gob file
            string sRead = "";

            // Gob table
            DSGobTable oGobTable = null;

            // Progress
            long nStreamLength = 0;
            long nBytesRead = 0;
            double nPercent = 0;

            // Raise a progress event
            RaiseLoadProgressEvent(0f);

            // Save the location of the loaded file
            m_sFileName = sFileName;

            // Start fresh
            m_oTables = new DSSortedList();

            // open file for read
            oFile = new StreamReader(sFileName);

            // Get gross size for calculating progress
            nStreamLength = oFile.BaseStream.Length;

            // Read first line to find file version
            sRead = oFile.ReadLine();
            // Both versions share the same layout of one serialized table per line, so a single
            // reader handles them.
            if (sRead.Equals(m_cVERSION_11) == true || sRead.Equals(m_cVERSION_20) == true)
            {
                // The version checks out so no more action needed... 
                // continue processing the input

                // Read coming lines from stream to load each table
                sRead = oFile.ReadLine();
                while (sRead != null)
                {
                    // Get number of bytes processed
                    nBytesRead = oFile.BaseStream.Position;

                    // Calculate percent complete relative to an approximation of the
                    // number of bytes that we'll be going through
                    nPercent = (double)nBytesRead / (double)nStreamLength;
                    // File reading is scaled to the first 95%, leaving the last 5% for
                    // registration. For example, 400 of 1000 bytes gives 0.4 * 0.95 = 0.38.
                    nPercent *= 0.95;
                    RaiseLoadProgressEvent(nPercent);

                    // Convert stream back to a table
                    oGobTable = new DSGobTable();
                    // Each non-null line is treated as one whole table, so a blank line is still
                    // passed to DeSerialize.
                    oGobTable.DeSerialize(sRead);

                    // Add the table to the collection
                    m_oTables.Add(oGobTable.TableName, oGobTable);

                    // Read next table
                    sRead = oFile.ReadLine();
                }
            }
            else
            {
                // Stream doesn't contain a gob type
                throw (new System.Exception("File is not a proper Gob file or is not a recognized version."));
            }

            // close file
            oFile.Close();
           
            // Raise a progress event
            RaiseLoadProgressEvent(0.95);

            // Register the gob file in the Resource Manager 
            DSResourceManager.GetGlobalInstance().LoadGob(this, sKey);

            // Raise the final progress event series
            RaiseLoadProgressEvent(1f);

            return;
        }

        /// <summary>
        /// Works only after a load or an earlier save has set the file name, or after the FileName
        /// property was set.
        /// </summary>
        public void SaveGobFile()
        {
            // Check to see if the gob file contained a file name
            if (m_sFileName.Length == 0)
            {
                // Reject call since the gob file was built with the New command
                // and this can only be used to Store loaded Gob files
                // Use the overload that takes a file name instead
                throw (new System.Exception("This is a new Gob file that was not loaded, so the file name must be specified."));
            }

            // Write the data to the current file
            SaveGobFile(m_sFileName);

            return;
        }

        public void SaveGobFile(string sFileName)
        {
            string sSerialLine = "";
            DSGobTable oTable = null;

            // Start the save
            StreamWriter oFile = null;

            // This is where the file was written to the last time it
            // was read or saved
            // Keep track of this so that in the future you will know
            // where to save this Gob when the user wants to use SaveGobFile
            m_sFileName = sFileName;

            // open file for writing
            oFile = new StreamWriter(m_sFileName, false);

            // Write file version identifier
            oFile.WriteLine(m_cVERSION_20);

            // Read tables one at a time and convert each into a line of the file
            for (int i = 0; i < m_oTables.Count; i++)
            {
                // Get the next gob table object
                oTable = (DSGobTable)m_oTables.GetByIndex(i);

                // Serialize the object into a line
                sSerialLine = oTable.Serialize();

                // Dispose of table in memory
                oTable = null;

                // Write it to the oFile
                oFile.WriteLine(sSerialLine);
            }

            // close file
            oFile.Close();

            return;
        }

        /// <summary>
        /// Returns a new list that holds the same table objects, so changes to a table show through
        /// both lists.
        /// </summary>
        public DSSortedList GetTables(enumTableType oFilterToType)
        {
            DSGobTable oTable = null;
            DSSortedList oResult = new DSSortedList();

            // Read tables and test the type
            for (int i = 0; i < m_oTables.Count; i++)
            {
                // Get the next gob table object
                oTable = (DSGobTable)m_oTables.GetByIndex(i);

                // Test this tables type
                if (oTable.TableType == oFilterToType)
                {
                    // Add this reference to the filtered list
                    oResult.Add(oTable.TableName, oTable);
                }
            }

            return (oResult);
        }

        public object FindValue(string sTableName, string sColNameToSearch, object oValueToFind, string sColNameToReturn)
        {
            object gobReturnVal = FindValue(sTableName, sColNameToSearch, oValueToFind, sColNameToReturn, true);

            return gobReturnVal;
        }

        /// <summary>
        /// All errors, including not-found errors the table raises when bThrowErrorIfNotFound is
        /// true, are caught and passed to DSMisc.ShowErrors. The caller then receives null instead
        /// of an exception.
        /// </summary>
        public object FindValue(string sTableName, string sColNameToSearch, object oValueToFind, string sColNameToReturn, bool bThrowErrorIfNotFound)
        {
            DSGobTable oTable = null;
            object oReturn = null;

            // Error support
            try
            {
                // Look for table
                oTable = GetTable(sTableName);
                if (oTable == null)
                {
                    throw (new System.Exception("Unable to find table <" + sTableName + "> in Gob file."));
                }

                // Call same-named method at the table level
                oReturn = oTable.FindValue(sColNameToSearch, oValueToFind, sColNameToReturn, bThrowErrorIfNotFound);
                //However, for simplicity and ease of use we will convert DBNULL objects to null so the coder does not have to check for both (db technicality)
                if (oReturn != null)
                {
                    if (oReturn.GetType().ToString() == "System.DBNull")
                    {
                        oReturn = null;
                    }
                }

            }
            catch (Exception oEx)
            {
                DSMisc.ShowErrors(oEx);
            }

            return (oReturn);
        }


        public object FindValue(string sTableName, int nRowIndex, string sColNameToReturn)
        {
            object gobReturnVal = FindValue(sTableName, nRowIndex, sColNameToReturn, true);

            return gobReturnVal;
        }

        /// <summary>
        /// Same error handling as the column search: any failure is shown through DSMisc.ShowErrors
        /// and null is returned.
        /// </summary>
        public object FindValue(string sTableName, int nRowIndex, string sColNameToReturn, bool bThrowErrorIfNotFound)
        {
            DSGobTable oTable = null;
            object oReturn = null;

            // Error support
            try
            {
                // Look for table
                oTable = GetTable(sTableName);
                if (oTable == null)
                {
                    throw (new System.Exception("Unable to find table <" + sTableName + "> in Gob file."));
                }

                // Call same-named method at the table level
                oReturn = oTable.FindValue(nRowIndex, sColNameToReturn, bThrowErrorIfNotFound);

                //However, for simplicity and ease of use we will convert DBNULL objects to null so the coder does not have to check for both (db technicality)
                if (oReturn != null)
                {
                    if (oReturn.GetType().ToString() == "System.DBNull")
                    {
                        oReturn = null;
                    }
                }
            }
            catch (Exception oEx)
            {
                DSMisc.ShowErrors(oEx);
            }

            return (oReturn);
        }

        // ****************************************************************************
        // Properties
        // ****************************************************************************

        public DSSortedList Tables
        {
            get
            {
                return (m_oTables);
            }
        }

        public string FileName
        {
            get
            {
                return (m_sFileName);
            }
            set
            {
                m_sFileName = value;
            }
        }
    }
}
