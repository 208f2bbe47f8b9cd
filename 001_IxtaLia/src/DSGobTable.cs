/*
 * Holds a table of rows and columns in a System.Data.DataTable, plus an optional in-memory file
 * and a set of picture-bounds, border, colour and sound settings, and turns all of it into one
 * delimited string and back. AddRow, AddColumn, SetData and DeSerialize each rebuild a
 * two-dimensional object copy of the table. GetData and the row-index FindValue read that copy, so
 * edits made straight through the DataTable property only show there after one of those calls.
 * FindValue and FindRow look up rows by a column value and record a call count and a lookup time
 * in public fields. Serialize writes the fields in a fixed order split by a marker string, and
 * DeSerialize reads them back by position, filling in defaults when a record has fewer fields.
 */
#region Using directives

using System;
using System.Drawing;
using System.Data;
using System.Drawing.Imaging;
using System.IO;

#endregion

namespace IxtaLia
{
	public class DSGobTable
	{
		#region Constants

		private const string m_cVERSION_1 = "DSGobTable v1.0";
		private const string m_cVERSION_2 = "DSGobTable v2.0";
		
		/// <summary>
		/// Marker placed after every serialized field; DeSerialize splits the record on it and
		/// reads the fields by their position.
		/// </summary>
		private const string m_cSEP				 = "[*GTSep*]";
		/// <summary>
		/// Tokens that EscapeString puts in place of CR, LF and NUL, and that UnEscapeString turns
		/// back into those characters.
		/// </summary>
		private const string m_cLF_REPLACEMENT	 = "[*BkslN*]";
		private const string m_cCR_REPLACEMENT   = "[*BkslR*]";
		private const string m_cNULL_REPLACEMENT = "[*Bksl0*]";
		
		#endregion

		#region Variables

		private System.Data.DataTable m_oDataTable = new System.Data.DataTable();
		private string m_sOriginalFileName = "";
		private MemoryStream m_oFile;
		private string m_sFolderName = "";

		private string m_sBorderFill_GraphicKey = "";
				
		/// <summary>
		/// Cache of the table's cells indexed [row, column], rebuilt by CreateObjAryFromDataTable;
		/// its size matches the table only as of the last rebuild.
		/// </summary>
		private object[,] m_oData;


		/// <summary>
		/// Border graphic keys, written by Serialize and read by DeSerialize as eight fields in a
		/// row (fields 9 to 16).
		/// </summary>
		private string[] m_saBorderGraphicKey = new string[8];
		enumTableType m_nTableType;
		private long m_nRealPic_Left;
		private long m_nRealPic_Top;
		private long m_nRealPic_Right;
		private long m_nRealPic_Bottom;
		private enumBorderFillType m_nBorderFill_Type;
		private int m_nBorderFill_Color = Color.White.ToArgb();
		private bool m_bBorderFill_Stretch = false;
		private long m_nBorderFillDiffPoint_Left	= 0;
		private long m_nBorderFillDiffPoint_Top		= 0;
		private long m_nBorderFillDiffPoint_Right	= 0;
		private long m_nBorderFillDiffPoint_Bottom	= 0;
		private int m_nAlphaColor = Color.Blue.ToArgb();
		/// <summary>
		/// Defaults to -1, and DeSerialize sets it back to -1 when the record has no field for it.
		/// </summary>
		private long m_nMaxSoundInstances = -1;
		private double m_nSecondsBetweenPlays = 0;

		#region Debugging Variables

		/// <summary>
		/// nCount goes up on every FindValue and FindRow call, even one that then fails;
		/// nTotalFindTime is overwritten, not added to, with the seconds taken by the latest lookup
		/// that found its row.
		/// </summary>
		public long nCount = 0;
		public double nTotalFindTime = 0;

		#endregion Debugging Variables
		

		#endregion Variables


		#region Constructor Methods

		public DSGobTable()
		{
		}
		

		#endregion

		#region Methods

		#region AddFile

		/// <summary>
		/// Keeps the caller's stream object itself; its position is left where it is.
		/// </summary>
		public void AddFile(MemoryStream oFile)
		{
			m_oFile = oFile;
		}

		/// <summary>
		/// Appends an empty row and rebuilds the cache, so GetData can reach the new row index.
		/// </summary>
		public void AddRow()
		{
			m_oDataTable.Rows.Add(m_oDataTable.NewRow());
			CreateObjAryFromDataTable();
		}
		
		/// <summary>
		/// The column type defaults to string, taken from an empty string's GetType.
		/// </summary>
		public void AddColumn(string sColName)
		{
			string sDummy = "";
			AddColumn(sColName, sDummy.GetType());
		}
		
		/// <summary>
		/// The DataTable rejects a duplicate column name; after a successful add, the cache is
		/// rebuilt so every row gains the new cell.
		/// </summary>
		public void AddColumn(string sColName, System.Type oColType)
		{
			DataColumn oColumn = null;

			oColumn = new DataColumn();

			oColumn.DataType = oColType;
			oColumn.ColumnName = sColName;
			m_oDataTable.Columns.Add(oColumn);

			CreateObjAryFromDataTable();
		}

		/// <summary>
		/// An unknown name yields null from the Columns indexer, so reading Ordinal throws rather
		/// than returning -1.
		/// </summary>
		public int GetColumnIndex(string sColName)
		{
			return m_oDataTable.Columns[sColName].Ordinal;			
		}

		public void SetData(string sColName, long nRowIndex, object oData)
		{
			long nColIndex = -1;
			nColIndex = this.GetColumnIndex(sColName);
			if (nColIndex == -1)
				throw new Exception("Column <" + sColName + "> does not exist in this table.");

			SetData(nColIndex, nRowIndex, oData);
		}

		/// <summary>
		/// When the row index is past the end, rows are appended until it exists, and the last row
		/// appended is the one written. For example, with 2 rows and index 4, rows 2, 3 and 4 are
		/// added and the value lands in row 4.
		/// </summary>
		public void SetData(long nColIndex, long nRowIndex, object oData)
		{
			DataRow oDataRow = null;
			
			if (nColIndex > m_oDataTable.Columns.Count || nColIndex < 0)
				throw new Exception("Column <" + nColIndex.ToString() + "> does not exist.");

			if (nRowIndex >= m_oDataTable.Rows.Count)
			{
				while (nRowIndex >= m_oDataTable.Rows.Count)
				{
					oDataRow = m_oDataTable.NewRow();
					m_oDataTable.Rows.Add(oDataRow);
				}
			}
			else
				oDataRow = m_oDataTable.Rows[(int)nRowIndex];
			
			oDataRow[(int)nColIndex] = oData;

			// Rebuilds the whole cache after each write, so each call costs rows times columns
			// cell copies.
			CreateObjAryFromDataTable();
		}

		public object GetData(string sColName, long nRowIndex)
		{
			long nColIndex = -1;
			nColIndex = this.GetColumnIndex(sColName);
			if (nColIndex == -1)
				throw new Exception("Column <" + sColName + "> does not exist in this table.");

			return GetData(nColIndex, nRowIndex);
		}

		/// <summary>
		/// Reads from the cache, not the DataTable, so the value is as of the last rebuild.
		/// </summary>
		public object GetData(long nColIndex, long nRowIndex)
		{
			object oOut = null;

			if (nColIndex < 0 || nColIndex > m_oDataTable.Columns.Count)
				throw new Exception("Column <" + nColIndex.ToString() + "> does not exist.");

			if (nRowIndex < 0 || nRowIndex > m_oDataTable.Rows.Count)
				throw new Exception("Row <" + nRowIndex.ToString() + "> does not exist.");
			
			
			oOut = m_oData[nRowIndex, nColIndex];

			return oOut;
		}

		/// <summary>
		/// Same lookup, throwing when no row matches.
		/// </summary>
		public object FindValue(string sColNameToSearch, object oValueToFind, string sColNameToReturn)
		{
			return FindValue(sColNameToSearch, oValueToFind, sColNameToReturn, true);
		}
		public object FindValue(string sColNameToSearch, object oValueToFind, string sColNameToReturn, bool bThrowErrorIfNotFound)
		{
			this.nCount++;
			DateTime nMark1 = DateTime.Now;

			DataRow oDataRow = null;
			object oOut = null;
			object oObj;
			int nReturnIndex = -1;
			int nSearchIndex = -1;

			nSearchIndex = this.GetColumnIndex(sColNameToSearch);
			if (nSearchIndex == -1)
				throw new Exception("Unable to find column <" + sColNameToSearch + "> in table <" + this.TableName + "> in Gob file.");

			// A unique column becomes the table's primary key on each call, and Rows.Find then
			// matches by the column's typed value. Any other column is scanned row by row
			// comparing ToString text, so an int 5 matches a string "5", and the first match wins.
			if (m_oDataTable.Columns[sColNameToSearch].Unique)
			{
				m_oDataTable.PrimaryKey = new DataColumn[] { m_oDataTable.Columns[sColNameToSearch] };
				oDataRow = m_oDataTable.Rows.Find(oValueToFind);
			}
			else
			{
				// Find based on brute search 
				oDataRow = null;
				for (long n = 0; n < m_oDataTable.Rows.Count; n++)
				{
					oObj = this.GetData(nSearchIndex, n);
					if (oObj.ToString() == oValueToFind.ToString())
					{
						oDataRow = m_oDataTable.Rows[(int)n];
						break;
					}
				}
			}

			// When nothing matches, this either throws or returns null, and nTotalFindTime is left
			// unchanged.
			if (oDataRow == null)
			{
				if (bThrowErrorIfNotFound)
					throw new Exception("Unable to find a row in in table <" + this.TableName + "> with the primary key of value <" + oValueToFind.ToString() + "> specified in the Gob file.");
				else
					return null;
			}

			nReturnIndex = this.GetColumnIndex(sColNameToReturn);
			if (nReturnIndex == -1)
				throw new Exception("Unable to find column <" + sColNameToReturn + "> in table <" + this.TableName + "> in Gob file.");

			// Read from the found DataRow itself rather than from the cache.
			oOut = oDataRow[nReturnIndex];
			
			DateTime nMark2 = DateTime.Now;
			TimeSpan tsSpan = nMark2 - nMark1;
			this.nTotalFindTime = tsSpan.TotalSeconds;

			return oOut;
		}

		public object FindValue(int nRowIndex, string sColNameToReturn)
		{
			return FindValue(nRowIndex, sColNameToReturn, true);
		}
		/// <summary>
		/// Reads the cache directly. A row index outside it throws from the array indexer rather
		/// than giving a not-found result.
		/// </summary>
		public object FindValue(int nRowIndex, string sColNameToReturn, bool bThrowErrorIfNotFound)
		{
			this.nCount++;

			DateTime nMark1 = DateTime.Now;
			object oOut = null;
			int nReturnIndex = -1;

			nReturnIndex = this.GetColumnIndex(sColNameToReturn);
			if (nReturnIndex == -1)
				throw new Exception("Unable to find column <" + sColNameToReturn + "> in table <" + this.TableName + "> in Gob file.");

			oOut = m_oData[nRowIndex, nReturnIndex];

			DateTime nMark2 = DateTime.Now;
			TimeSpan tsSpan = nMark2 - nMark1;
			this.nTotalFindTime = tsSpan.TotalSeconds;

			return oOut;
		}

		/// <summary>
		/// Returns the index of the first row whose text matches, and -1 when none does; the flag
		/// is fixed to false, so a missing value never raises the not-found exception.
		/// </summary>
		public int FindRow(string sColNameToSearch, object oValueToFind)
		{
			this.nCount++;
			bool bThrowErrorIfNotFound = false;

			DateTime nMark1 = DateTime.Now;

			object oObj;
			int nOut = -1;
			int nSearchIndex = -1;

			nSearchIndex = this.GetColumnIndex(sColNameToSearch);
			if (nSearchIndex == -1)
				throw new Exception("Unable to find column <" + sColNameToSearch + "> in table <" + this.TableName + "> in Gob file.");

			for (long n = 0; n < m_oDataTable.Rows.Count; n++)
			{
				oObj = this.GetData(nSearchIndex, n);
				if (oObj.ToString() == oValueToFind.ToString())
				{
					nOut = (int)n;
					break;
				}
			}

			if (nOut == -1)
			{
				if (bThrowErrorIfNotFound == true)
					throw new Exception("Unable to find a row in in table <" + this.TableName + "> with the primary key of value <" + oValueToFind.ToString() + "> specified in the Gob file.");
				else
					return -1;
			}

			DateTime nMark2 = DateTime.Now;
			TimeSpan tsSpan = nMark2 - nMark1;
			this.nTotalFindTime = tsSpan.TotalSeconds;
			
			return nOut;
		}
		#endregion

		#region Escaping Methods

		/// <summary>
		/// Escape reserved DSGobTable_v2.0 characters so they can be natively stored in the DSGobTable_v2.0 framework.
		/// </summary>
		/// <param name="sRecord"></param>
		/// <returns></returns>
		public string EscapeString(string sRecord)
		{
			// Each character is replaced on its own, so a CR LF pair becomes the CR token followed
			// by the LF token.
			string sOut = sRecord;
			sOut = sOut.Replace("\r", m_cCR_REPLACEMENT);
			sOut = sOut.Replace("\n", m_cLF_REPLACEMENT);
			sOut = sOut.Replace("\0", m_cNULL_REPLACEMENT);

			return sOut;
		}

		/// <summary>
		/// Revert reserved DSGobTable_v2.0 characters so they can be used by the applications that load this object.
		/// </summary>
		/// <param name="sRecord"></param>
		/// <returns></returns>
		public string UnEscapeString(string sRecord)
		{
			string sOut = sRecord;
			sOut = sOut.Replace(m_cCR_REPLACEMENT, "\r");	
			sOut = sOut.Replace(m_cLF_REPLACEMENT, "\n");	
			sOut = sOut.Replace(m_cNULL_REPLACEMENT, "\0");

			return sOut;
		}
		
		#endregion

		#region Serialize Methods
		/// <summary>
		/// Serialize changes the object before writing: DataTable and Border types drop their file,
		/// and any type other than DataTable or SpriteSheet clears the table's rows. The field
		/// order is table, file name, file, folder, type, four picture bounds, eight border keys,
		/// fill key, fill colour, four diff points, fill type, alpha colour, max sound instances,
		/// seconds between plays, stretch.
		/// </summary>
		public string Serialize()
		{
			string sOut = "";
			
			if (m_nTableType == enumTableType.DataTable || m_nTableType == enumTableType.Border)
				m_oFile = null;
			
			if (this.TableType != enumTableType.DataTable && this.TableType != enumTableType.SpriteSheet)
			{
				m_oDataTable.Clear();
			}



			int i;
			sOut = 
				EscapeString(DSMisc.Serialize(m_oDataTable)) + m_cSEP +
				EscapeString(m_sOriginalFileName) + m_cSEP +
				EscapeString(DSMisc.Serialize(m_oFile)) + m_cSEP +
				EscapeString(m_sFolderName) + m_cSEP +
				Convert.ToInt64(m_nTableType).ToString() + m_cSEP +
				m_nRealPic_Left.ToString() + m_cSEP +
				m_nRealPic_Top.ToString() + m_cSEP +
				m_nRealPic_Right.ToString() + m_cSEP +
				m_nRealPic_Bottom.ToString() + m_cSEP;

			// Border and fill keys go out unescaped; a null key is written as empty text by string
			// concatenation.
			for (i = 0; i < 8; i++)
				sOut += m_saBorderGraphicKey[i] + m_cSEP;
			
			sOut +=
				m_sBorderFill_GraphicKey + m_cSEP +
				m_nBorderFill_Color.ToString() + m_cSEP +
				m_nBorderFillDiffPoint_Left.ToString() + m_cSEP +
				m_nBorderFillDiffPoint_Top.ToString() + m_cSEP +
				m_nBorderFillDiffPoint_Right.ToString() + m_cSEP +
				m_nBorderFillDiffPoint_Bottom.ToString() + m_cSEP +
				(Convert.ToInt32(m_nBorderFill_Type)).ToString() + m_cSEP +
				m_nAlphaColor.ToString() + m_cSEP +
				m_nMaxSoundInstances.ToString() + m_cSEP +
				m_nSecondsBetweenPlays.ToString() + m_cSEP +
				m_bBorderFill_Stretch.ToString() + m_cSEP;


			
			return sOut;
		}

		/// <summary>
		/// Always returns an empty string. The table, file name and file come first because every
		/// record has them; the cache is rebuilt from the new table, and the stream is rewound so
		/// readers start at byte 0.
		/// </summary>
		public string DeSerialize(string sRecord)
		{
			string[] sa = null;
			sa = DSMisc.Split(sRecord, m_cSEP);

			m_oDataTable = (DataTable)DSMisc.DeSerialize(UnEscapeString(sa[0]));
			m_sOriginalFileName	= UnEscapeString(sa[1]);
			m_oFile				= (MemoryStream)DSMisc.DeSerialize(UnEscapeString(sa[2]));
			CreateObjAryFromDataTable();

			if (m_oFile != null)
				m_oFile.Seek(0, SeekOrigin.Begin);		// Reset stream


			// A record with more than five fields uses the full layout. A shorter one has only the
			// first three, so the type is inferred from whether a file was read just above.
			if (sa.Length > 5)
			{
				m_sFolderName			= UnEscapeString(sa[3]);
				m_nTableType			= (enumTableType)Convert.ToInt64(UnEscapeString(sa[4]));
				m_nRealPic_Left			= Convert.ToInt64(sa[5]);
				m_nRealPic_Top			= Convert.ToInt64(sa[6]);
				m_nRealPic_Right		= Convert.ToInt64(sa[7]);
				m_nRealPic_Bottom		= Convert.ToInt64(sa[8]);
				for (int n = 0; n < 8; n++)
					m_saBorderGraphicKey[n] = sa[9 + n];

				m_sBorderFill_GraphicKey	= sa[17];
				m_nBorderFill_Color		= Convert.ToInt32(sa[18]);
				m_nBorderFillDiffPoint_Left = Convert.ToInt64(sa[19]);
				m_nBorderFillDiffPoint_Top = Convert.ToInt64(sa[20]);
				m_nBorderFillDiffPoint_Right = Convert.ToInt64(sa[21]);
				m_nBorderFillDiffPoint_Bottom = Convert.ToInt64(sa[22]);
				m_nBorderFill_Type		= (enumBorderFillType)Convert.ToInt64(sa[23]);
				m_nAlphaColor			= Convert.ToInt32(sa[24]);
			}
			else
			{
				// Old format ... use old defaults
				if (IsFile == false)
					m_nTableType = enumTableType.DataTable;
				else
					m_nTableType = enumTableType.Other;
			}

			// Each trailing field is read only when the record's length is more than one past its
			// index; otherwise the default is restored, so a reused object holds no stale value.
			if (sa.Length > 26)
				m_nMaxSoundInstances = Convert.ToInt64(sa[25]);
			else
				m_nMaxSoundInstances = -1;

			if (sa.Length > 27)
				m_nSecondsBetweenPlays = Convert.ToDouble(sa[26]);
			else
				m_nSecondsBetweenPlays = 0;

			if (sa.Length > 28)
				m_bBorderFill_Stretch = Convert.ToBoolean(sa[27]);
			else
				m_bBorderFill_Stretch = false;

			return "";
		}

		#endregion

		#region OTHER METHODS




		/// <summary>
		/// Copies every cell from the DataTable into a new array sized to the current row and
		/// column counts, replacing the old array.
		/// </summary>
		private void CreateObjAryFromDataTable()
		{
			m_oData = new object[m_oDataTable.Rows.Count, m_oDataTable.Columns.Count];
			for (int nRow = 0; nRow < m_oDataTable.Rows.Count; nRow++)
				for (int nCol = 0; nCol < m_oDataTable.Columns.Count; nCol++)
					m_oData[nRow, nCol] = m_oDataTable.Rows[nRow][nCol];
		}

		#endregion OTHER METHODS

		#endregion METHODS

		#region Properties

		public string TableName
		{
			get {return m_oDataTable.TableName;}
			set {m_oDataTable.TableName = value;}
		}
		/// <summary>
		/// Replacing the table here leaves the cache built from the old one until a mutator or
		/// DeSerialize rebuilds it.
		/// </summary>
		public DataTable DataTable
		{
			get {return m_oDataTable;}
			set {m_oDataTable = value;}
		}
		public MemoryStream File
		{
			get	{return m_oFile; }
		}

		/// <summary>
		/// True whenever a stream is held, whether it came from AddFile or DeSerialize.
		/// </summary>
		public bool IsFile
		{
			get
			{
				return !(m_oFile == null);
			}
		}
		public string OriginalFileName
		{
			get {return m_sOriginalFileName; 
			}
			set {m_sOriginalFileName = value; 
			}
		}
		public int RowCount
		{
			get {return m_oDataTable.Rows.Count;}
		}

		public string FolderName
		{
			get {return m_sFolderName; }
			set {m_sFolderName = value; }
		}
		public enumTableType TableType
		{
			get	{	return m_nTableType;	}
			set	{	m_nTableType = value; }
		}
		public long RealPic_Left
		{
		get	{ return m_nRealPic_Left ;	}
		set	{ m_nRealPic_Left	= value; }
		}
	public long RealPic_Top
	{
		get	{ return m_nRealPic_Top ;	}
		set	{ m_nRealPic_Top	= value; }
	}

	public long RealPic_Right
	{
		get	{ return m_nRealPic_Right ;	}
		set	{ m_nRealPic_Right	= value; }
	}

	public long RealPic_Bottom
	{
		get	{ return m_nRealPic_Bottom ;	}
		set	{ m_nRealPic_Bottom	= value; }
	}
	public int AlphaColor
	{
		get	{	return m_nAlphaColor;	}
		set	{	m_nAlphaColor = value; }
	}
	/// <summary>
	/// Serialize and DeSerialize index eight entries, so a replacement array needs at least eight.
	/// </summary>
	public string[] BorderGraphicKey
	{
		get	{ return m_saBorderGraphicKey; }
		set	{ m_saBorderGraphicKey = value; }
	}

	public enumBorderFillType BorderFillType
	{
		get	{ return m_nBorderFill_Type; }
		set	{ m_nBorderFill_Type = value; }
	}

	public string BorderFillGraphicKey
	{
		get	{ return m_sBorderFill_GraphicKey; }
		set	{ m_sBorderFill_GraphicKey = value; }
	}
				 
	public int BorderFillColor
	{
		get {return m_nBorderFill_Color; }
		set {m_nBorderFill_Color = value; }
	}

	public bool BorderFillStretch
	{
		get {return m_bBorderFill_Stretch; }
		set {m_bBorderFill_Stretch = value; }
	}

	public long BorderFillDiffPoint_Left
	{
		get {return m_nBorderFillDiffPoint_Left; }
		set {m_nBorderFillDiffPoint_Left = value; }
	}

	public long BorderFillDiffPoint_Top
	{
		get {return m_nBorderFillDiffPoint_Top; }
		set {m_nBorderFillDiffPoint_Top = value; }
	}

	public long BorderFillDiffPoint_Right
	{
		get {return m_nBorderFillDiffPoint_Right; }
		set {m_nBorderFillDiffPoint_Right = value; }
	}

	public long BorderFillDiffPoint_Bottom
	{
		get {return m_nBorderFillDiffPoint_Bottom; }
		set {m_nBorderFillDiffPoint_Bottom = value; }
	}

	public long MaxSoundInstances
	{
		get	{ return m_nMaxSoundInstances ;	}
		set	{ m_nMaxSoundInstances	= value; }
	}

	public double SecondsBetweenPlays
	{
		get	{ return m_nSecondsBetweenPlays	;}
		set	{ m_nSecondsBetweenPlays = value; }
	}


		#endregion Properties


	}
}
