using System;
using System.Data;
using System.Data.OleDb;


namespace IxtaLia
{
    //##############################################################################
    //                               IxtaLia database RSet class
    //##############################################################################
    public class DSRSet
    {
        private DataSet m_oDataSet;
        private DataRowCollection m_oDataRows;
        private DB m_oDB;
        private int m_nCurrentRow = -1;

        public DSRSet() { }
        //############################################################################################
        public void MoveFirst()
        {
            try
            {
                m_nCurrentRow = 0;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.MoveFirst Failed.", oException);
            }
        }
        //############################################################################################
        public bool MoveNext()
        {
            bool bEOF = false;

            try
            {
                m_nCurrentRow++;
                bEOF = EOF();
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.MoveNext Failed.", oException);
            }

            return bEOF;
        }
        //############################################################################################
        public bool EOF()
        {
            bool bEOF = false;

            try
            {

                bEOF = ((m_nCurrentRow >= m_oDataRows.Count) || (m_nCurrentRow < 0));
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.EOF Failed.", oException);
            }

            return bEOF;
        }
        //############################################################################################
        public DataRow GetDataRow(int nIndex)
        {
            DataRow oDataRow = null;

            try
            {
                if (nIndex < Count() && nIndex >= 0)
                    oDataRow = m_oDataRows[nIndex];
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.GetDataRow Failed.", oException);
            }

            return oDataRow;
        }
        //############################################################################################
        public bool GetBool(string sColumn)
        {
            DataRow oDataRow = null;
            bool bValue = false;

            try
            {
                if (EOF() == false)
                {

                    oDataRow = m_oDataRows[m_nCurrentRow];
                    bValue = (bool)oDataRow[sColumn];
                }
                else
                {

                    throw new Exception("Current location is EOF.");
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.GetBool Failed.", oException);
            }

            return bValue;
        }
        //############################################################################################
        public string GetString(string sColumn)
        {
            DataRow oDataRow = null;
            string sValue = "";

            try
            {
                if (EOF() == false)
                {

                    oDataRow = m_oDataRows[m_nCurrentRow];
                    sValue = (string)oDataRow[sColumn];
                }
                else
                {

                    throw new Exception("Current location is EOF.");
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.GetString Failed.", oException);
            }

            return sValue;
        }
        //############################################################################################
        public int GetInt(string sColumn)
        {
            DataRow oDataRow = null;
            int nValue = 0;

            try
            {
                if (EOF() == false)
                {

                    oDataRow = m_oDataRows[m_nCurrentRow];
                    nValue = (int)oDataRow[sColumn];
                }
                else
                {

                    throw new Exception("Current location is EOF.");
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.GetInt Failed.", oException);
            }

            return nValue;
        }
        //############################################################################################
        public int Count()
        {
            int nCount = 0;

            try
            {
                nCount = m_oDataRows.Count;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.MoveFirst Failed.", oException);
            }

            return nCount;
        }
        //############################################################################################
        public bool OpenRSet(string sSQL, DB oDB)
        {
            DataTable oDataTable;

            try
            {
                this.DB = oDB;

                // get data
                m_oDataSet = oDB.OpenDataSet(sSQL, "MyRSet");

                oDataTable = m_oDataSet.Tables["MyRSet"];

                m_oDataRows = oDataTable.Rows;

                // initialize m_nCurrentRow;

                m_nCurrentRow = -1;


            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.MoveFirst Failed.", oException);
            }

            return true;

        }
        //############################################################################################
        public bool OpenRSet(string sSQL)
        {

            try
            {
                if (DB == null)
                {
                    return false;
                }
                else
                {
                    bool bOpened = OpenRSet(sSQL, m_oDB);
                    return bOpened;
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.RSet.MoveFirst Failed.", oException);
            }

        }
        //############################################################################################
        public object DB
        {
            set { m_oDB = (DB)value; }
            get { return (object)m_oDB; }
        }
        //############################################################################################
    }

    //##############################################################################
    //                               IxtaLia database class
    //##############################################################################
    public class DB
    {
        //############################################################################################

        private OleDbConnection m_oCon;

        public DB() { }
        //############################################################################################
        public bool OpenDB(string sFileName)
        {
            string sC1, sC2;
            bool bOpened = false;

            sC1 = "Provider=Microsoft.JET.OLEDB.3.51;Data Source=" + sFileName;
            sC2 = "Provider=Microsoft.JET.OLEDB.4.0;Data Source=" + sFileName;

            try
            {
                // try 3.51
                if (OpenWithProvider(sC1) == false)
                {
                    // if not, try 4.0
                    if (OpenWithProvider(sC2) == true)
                        bOpened = true;
                }
                else
                    bOpened = true;

            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.OpenDB Failed.", oException);
            }

            return bOpened;
        }
        //############################################################################################
        private bool OpenWithProvider(string sProvider)
        {
            string sConString = "";
            bool bOpened = false;

            try
            {
                sConString = sProvider;

                // connect to database
                m_oCon = new OleDbConnection(sConString);
                // try to open connection to database
                m_oCon.Open();

                m_oCon.Close();

                bOpened = true;
            }
            catch
            {
                bOpened = false;
            }

            return bOpened;
        }
        //############################################################################################
        public bool CloseConnection(OleDbConnection oCon)
        {
            bool bClosed = false;

            try
            {
                if (oCon.State.Equals("Open"))
                {
                    oCon.Close();
                }
                oCon.Close();
                oCon.Dispose();//dispose connection object.

                bClosed = true;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.CloseConnection Failed.", oException);
            }

            return bClosed;
        }
        //############################################################################################
        public DataSet OpenDataSet(string sSQL, string sDataSetName)
        {
            // sSQL is sql statement
            DataSet oData = null;

            try
            {
                oData = new DataSet(); // initialize m_oData


                m_oCon.Open();

                OleDbDataAdapter da = new OleDbDataAdapter(sSQL, m_oCon);

                da.Fill(oData, sDataSetName);

                m_oCon.Close();

            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.OpenDataSet Failed.", oException);
            }
            finally
            {
                if (m_oCon != null)
                    m_oCon.Close();
            }

            return oData;
        }
        //############################################################################################
        public DataTable OpenDataTable(string sSQL, string sDataTableName)
        {
            DataSet oData = null;
            DataTable oDataTable = null;

            try
            {
                oData = OpenDataSet(sSQL, sDataTableName);
                oDataTable = oData.Tables[sDataTableName];
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.OpenDataTable Failed.", oException);
            }

            return oDataTable;
        }
        //############################################################################################
        public DataRowCollection OpenDataRows(string sSQL)
        {
            DataRowCollection oRows = null;
            DataTable oDataTable = null;

            try
            {
                oDataTable = OpenDataTable(sSQL, "MyNewDataRows");
                oRows = oDataTable.Rows;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.OpenDataRows Failed.", oException);
            }

            return oRows;
        }
        //############################################################################################
        public int Execute(string sSQL)
        {
            int nRecordsAffected = 0;

            try
            {
                m_oCon.Open();

                OleDbCommand cmd = new OleDbCommand(sSQL, m_oCon);

                nRecordsAffected = cmd.ExecuteNonQuery();

                m_oCon.Close();

            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.Execute Failed.", oException);
            }
            finally
            {
                if (m_oCon != null)
                    m_oCon.Close();
            }

            return nRecordsAffected;
        }
        //############################################################################################
        public DSRSet OpenRSet(string sSQL)
        {
            DSRSet oRSet = null;

            try
            {
                oRSet = new DSRSet();

                if (oRSet.OpenRSet(sSQL, this) == false)
                    oRSet = null;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DB.OpenRSet Failed.", oException);
            }


            return oRSet;
        }
        //############################################################################################
        public OleDbConnection Connection
        {
            set { m_oCon = value; }
            get { return m_oCon; }
        }
        //############################################################################################
    }
}
