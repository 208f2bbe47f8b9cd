using System;
using System.Collections;
using System.Text;


namespace IxtaLia
{
	/// <summary>
	/// This class will create a string, from different types of values.  The string
	/// can then be de-serialized, back into the original values.  The real advantange
	/// is to minimize the size of the string.
	/// </summary>
	public class DSSerialize: IEnumerable, IEnumerator
	{

		#region Constants

		// Constants used to format additional bits that store dynamic-width parameters
		private const int m_cTYPESTORAGE_NUMBITS = 4;
		private const int m_cINTLONG_INTSIZESTORAGE_NUMOFBITS = 6;
		private const int m_cDOUBLE_DECPRECISION_NUMOFPLACES = 5;
		private const int m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS = 6;
		private const int m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS = 5;
		private const int m_cSTRING_LENSTORAGE_NUMOFBITS = 4;
		private const int m_cHEADER_CLASSVER_SIZESTORAGE_NUMOFBITS = 4;
		private const int m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS = 6;
		private const int m_cHEADER_NUMELEMENTS_SIZESTORAGE_NUMOFBITS = 10;

		#endregion

		#region Constructor(s) / Initialization

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DSSerialize()
		{
			m_oPrepValues = new object[0];
		}

		/// <summary>
		/// Constructor, sets internal version.
		/// </summary>
		/// <param name="nVersion">
		/// The version number to stamp on the serialized data.
		/// </param>
		public DSSerialize(int nVersion)
		{
			m_nVersion = nVersion;
			m_oPrepValues = new object[0];
		}

		/// <summary>
		/// Constructor, takes a serialized string as a parameter and desirializes it.
		/// </summary>
		/// <param name="sSerialzed">
		/// The Serialized string.
		/// </param>
		public DSSerialize(string sSerialzed)
		{
			m_oPrepValues = new object[0];
			DeSerialize(sSerialzed);
		}

		#endregion

		#region Serialization Methods

		/// <summary>
		/// This method will return the data in this instance in its serialized
		/// format.
		/// </summary>
		/// <returns>
		/// The serialized string containing the data in this instance.
		/// </returns>
		public string Serialize()
		{
			return Serialize(m_nVersion);
		}

		/// <summary>
		/// This method will serialize the data in the instance into a string
		/// that can be passed to another language
		/// </summary>
		/// <param name="nVersion">The version to stamp onto the string</param>
		/// <returns>The serialized string</returns>
		public string Serialize(int nVersion)
		{
			DSBitArray oSerializedValues = null;
			ArrayList oStringValues = null;
			string sPartialString = "";
			string sSerializedString = "";

			
			// Gather the serialized bits and the string data that needs to follow it (concatenated)
			SerializeToBitArray(nVersion, out oSerializedValues, out oStringValues);


			// Handle making the string
			sSerializedString = DSBitArray.ConvertBitArrayToString(oSerializedValues);

			for (int i = 0; i < oStringValues.Count; i++)
			{
				sPartialString = (string)oStringValues[i];
				sSerializedString += sPartialString;
			}


			// Finall, return the string
			return sSerializedString;

		}

		/// <summary>
		/// This method will serialize the data in the instance into a string
		/// that can be passed to another language
		/// </summary>
		/// <returns>The serialized string</returns>
		public byte[] SerializeToByteArray()
		{
			return SerializeToByteArray(m_nVersion);
		}

		/// <summary>
		/// This method will serialize the data in the instance into a string
		/// that can be passed to another language
		/// </summary>
		/// <param name="nVersion">The version to stamp onto the string</param>
		/// <returns>The serialized string</returns>
		public byte[] SerializeToByteArray(int nVersion)
		{
			DSBitArray oSerializedValues = null;
			byte[] oaSerializedString = null;
			string sPartialString = "";
			ArrayList oStringValues = null;
			int nByteArrayPos = 0;
			long nLenOfStringPieces = 0;
			
			// Gather the serialized bits and the string data that needs to follow it (concatenated)
			SerializeToBitArray(nVersion, out oSerializedValues, out oStringValues);


			for (int i = 0; i < oStringValues.Count; i++)
			{
				if (oStringValues[i] != null)
				{
					// Strings follow the bits as UTF-8, so a character above code 127 takes more than one byte
					nLenOfStringPieces += Encoding.UTF8.GetByteCount((string)oStringValues[i]);
				}
			}


			// Handle making the string
			oaSerializedString = new byte[(oSerializedValues.Length / 8) + nLenOfStringPieces];
			oSerializedValues.InternalBitArray.CopyTo(oaSerializedString, 0);

			nByteArrayPos = (int)(oSerializedValues.Length / 8);

			for (int i = 0; i < oStringValues.Count; i++)
			{
				sPartialString = (string)oStringValues[i];
				nByteArrayPos += Encoding.UTF8.GetBytes(sPartialString, 0, sPartialString.Length, oaSerializedString, nByteArrayPos);

			}


			// Finall, return the string
			return oaSerializedString;

		}


		/// <summary>
		/// This method will serialize the data contained in this instance
		/// to a bit array and a list of strings.  This method is
		/// shared by the "Serialze" and the "SerializeToByteArray" methods.
		/// </summary>
		/// <param name="nVersion">The version to stamp on the data</param>
		/// <param name="oSerializedValues">A BitArray object reference that will get the bits used to represent the data</param>
		/// <param name="oStringValues">An ArrayList reference that will get the string data</param>
		private void SerializeToBitArray(int nVersion, out DSBitArray oSerializedValues, out ArrayList oStringValues)
		{
			enumType oValueType = enumType.NotSet;
			int nBitsToSkipForPadding = 0;


			// Initialize vars and storage
			oSerializedValues = new DSBitArray(m_oPrepValues.Length * 25);
			oStringValues = new ArrayList();
			int nBitPosition = 0;

	
			// Store the class version number (static 4 bit allocation)
			DSBitArray.ConvertIntToBitArray(	oSerializedValues, 
				nBitPosition, 
				m_cHEADER_CLASSVER_SIZESTORAGE_NUMOFBITS, 
				1 );
			nBitPosition += m_cHEADER_CLASSVER_SIZESTORAGE_NUMOFBITS;

	
			// Store the user version number (static 6 bit allocation)
			if (nVersion > Math.Pow(2,m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS))
			{
				throw new Exception(	"You are trying to save the version number " + nVersion + 
					", however only " + m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS.ToString() + 
					" bits have been allocated for this field so " + 
					Math.Pow(2,m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS).ToString() + 
					" is the biggest number you can use.");
			}
			DSBitArray.ConvertIntToBitArray(	oSerializedValues, 
				nBitPosition, 
				m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS, 
				nVersion );
			nBitPosition += m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS;

	
			// Walk through the variables and prepare the string
			for (int i = 0; i < m_oPrepValues.Length; i++)
			{
				oValueType = GetTypeEnum(m_oPrepValues[i]);

				StoreVariable(m_oPrepValues[i], ref oSerializedValues, ref nBitPosition, ref oStringValues);
			}


			// Store "EndOfTypes" flag to end the de-serialization
			DSBitArray.ConvertIntToBitArray(	oSerializedValues, 
				nBitPosition, 
				m_cTYPESTORAGE_NUMBITS, 
				System.Convert.ToInt32(enumType.EndOfTypes) );
			nBitPosition += m_cTYPESTORAGE_NUMBITS;

	
			// Do some byte padding so we don't split a string across multiple bytes, this
			// make serialization and deserialization much easier
			nBitsToSkipForPadding = 8 - (oSerializedValues.Length % 8);
			oSerializedValues.Insert(0, nBitsToSkipForPadding);
			oSerializedValues.Set(nBitsToSkipForPadding-1, true);
			nBitPosition += nBitsToSkipForPadding;

		}

		
		/// <summary>
		/// This method will store a single variable in the local serialized
		/// bit storage.
		/// </summary>
		/// <param name="oVariable">
		/// The variable to store, supported types are System.Int32,
		/// System.Int64, System.Single, System.Double, string, bool,
		/// ArrayList and DSSerialize.
		/// </param>
		/// <param name="oSerializedValues">
		/// The BitArray object this method will use to store the bits
		/// representing the variable.
		/// </param>
		/// <param name="nPos">
		/// The current position in the oSerializedValues BitArray object.
		/// </param>
		/// <param name="oStringValues">
		/// An ArrayList of additional strings to append to the serialized string
		/// as strings cannot be easily stored in bits efficiently.
		/// </param>
		private void StoreVariable(object oVariable, ref DSBitArray oSerializedValues, ref int nPos, ref ArrayList oStringValues)
		{
			ArrayList		oList = null;
			enumType		oValueType = enumType.NotSet;
			
			string			sVariable="";
			long			nVariable=0;
			long			nDecNbr=0;
			double		nWholeFull=0;
			double		nDecFull=0;
			bool			bVariable=false;

			
			// Prepare the type designator, and store it (static 4 bit allocation)
			oValueType = GetTypeEnum(oVariable);

			DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, m_cTYPESTORAGE_NUMBITS, System.Convert.ToInt32(oValueType));
			nPos += m_cTYPESTORAGE_NUMBITS;


		
			// If this is not a valid type then don't store a value
			if (oValueType == enumType.NotSet)
			{
				return;
			}


			// If this is a zero, then don't store any more bits, we just need
			// the flag so we know the type when we de-serialize
			if (	oValueType == enumType.LongZero	||
				oValueType == enumType.IntZero	||
				oValueType == enumType.DoubleZero	||
				oValueType == enumType.FloatZero
				)
			{
				return;
			}

		
			// Depending on the type, do something
			if (oValueType == enumType.List || oValueType == enumType.Serialization)
			{
				if (oValueType == enumType.List)
				{
					oList = (ArrayList)oVariable;
				}
				else if (oValueType == enumType.Serialization)
				{
					oList = ((DSSerialize)oVariable).GetValuesAsArrayList();

					if (((DSSerialize)oVariable).m_nVersion > 0)
					{

						// Store the flag that this sub-serialization has its own version number
						// (static 1 bit allocation)
						DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 1, 1 );
						nPos += 1;
						
					
						// Store the version number (static 6 bit allocation)
						if (((DSSerialize)oVariable).m_nVersion > Math.Pow(2,m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS))
						{
							throw new Exception(	"You are trying to save the version number " + ((DSSerialize)oVariable).m_nVersion.ToString() + 
								", however only " + m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS.ToString() + 
								" bits have been allocated for this field so " + 
								Math.Pow(2,m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS).ToString() + " is the biggest number you can use.");
						}
						else
						{
							DSBitArray.ConvertIntToBitArray(	oSerializedValues, 
								nPos,
								m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS, 
								((DSSerialize)oVariable).m_nVersion );
							nPos += m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS;
						}
					}
					else
					{
						// Store the flag that this sub-serialization does NOT have its own version number
						// (static 1 bit allocation)
						DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, 1, 0 );
						nPos += 1;
					}
				}
				
				
				// Store the number of elements in this collection
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, m_cHEADER_NUMELEMENTS_SIZESTORAGE_NUMOFBITS, oList.Count );
				nPos += (int)m_cHEADER_NUMELEMENTS_SIZESTORAGE_NUMOFBITS;


				// All of the elements in the subset will be at the next level
				for (int i = 0; i < oList.Count; i++)
				{
					StoreVariable(oList[i], ref oSerializedValues, ref nPos, ref oStringValues);
				}

			}
			else if (oValueType == enumType.Int || oValueType == enumType.Long)
			{
				nVariable = System.Convert.ToInt64(oVariable);
				oSerializedValues.Set(nPos, nVariable < 0);
				nPos += 1;
				
				StoreDynamicLong(System.Math.Abs(nVariable), (int)m_cINTLONG_INTSIZESTORAGE_NUMOFBITS, ref oSerializedValues, ref nPos);
			}
			else if (oValueType == enumType.Double || oValueType == enumType.Float)
			{
				nWholeFull = System.Convert.ToDouble(oVariable);
				if (nWholeFull < 0)
				{
					nVariable = (long)System.Math.Ceiling(nWholeFull);
				}
				else
				{
					nVariable = (long)System.Math.Floor(nWholeFull);
				}
				
				nDecFull = nWholeFull - nVariable;
				nDecNbr = (long)Math.Round(Math.Abs(nDecFull) * Math.Pow(10,m_cDOUBLE_DECPRECISION_NUMOFPLACES));

				oSerializedValues.Set(nPos, (nWholeFull < 0));
				nPos += 1;

				StoreDynamicLong(	Math.Abs(nVariable), 
					(int)m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS, 
					ref oSerializedValues, ref nPos);
				StoreDynamicLong(	nDecNbr, 
					(int)m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS, 
					ref oSerializedValues, ref nPos);
			}
			else if (oValueType == enumType.String)
			{
				sVariable = System.Convert.ToString(oVariable);
				StoreDynamicLong(	sVariable.Length, 
					(int)m_cSTRING_LENSTORAGE_NUMOFBITS, 
					ref oSerializedValues, ref nPos);

				oStringValues.Add(sVariable);
			}
			else if (oValueType == enumType.Bool)
			{
				bVariable = System.Convert.ToBoolean(oVariable);
				oSerializedValues.Set(nPos, bVariable);
				nPos += 1;
			}
			else
			{
				throw new Exception("Data type not known.");
			}

		
		}


		/// <summary>
		/// This method will store a dynamic width long integer.
		/// </summary>
		/// <param name="nVariable">
		/// The variable to store.
		/// </param>
		/// <param name="nFixedStorageSize">
		/// The number of bits to store the size of the dynamic width long integer
		/// (also defines the max length in bits of the dynamic width long).
		/// With the example constants this value would be 6 bits which allows storage
		/// of an integer up to 64 bits in length (math pow(2,64) - 1).
		/// </param>
		/// <param name="oSerializedValues">The BitArray to store the serialized bits into.</param>
		/// <param name="nPos">The current position in the oSerializedValues BitArray.</param>
		private void StoreDynamicLong(long nVariable, int nFixedStorageSize, ref DSBitArray oSerializedValues, ref int nPos)
		{
			int			nBitSize = 0;

			try
			{
				// Find out how many bits we need to store this integer, and record it for when when run "RetreiveDynamicInt"
				nBitSize = DSBitArray.GetNumberOfBitsUsedIn(System.Math.Abs(nVariable));
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, nFixedStorageSize, nBitSize);
	
				nPos += nFixedStorageSize;
				DSBitArray.ConvertIntToBitArray(oSerializedValues, nPos, nBitSize, System.Math.Abs(nVariable));
	
				nPos += nBitSize;
			}
			catch (Exception oEx)
			{
				DSMisc.ShowErrors(oEx);
			}
		}


		#endregion

		#region DeSerialization Methods

		/// <summary>
		/// This method will deserialize the instance data, storing the version defined in
		/// the serialized string as the instance version.
		/// </summary>
		/// <param name="sSerialized">
		/// The string containing the serialized data.
		/// </param>
		public void DeSerialize(string sSerialized)
		{
			DeSerialize(sSerialized, ref m_nVersion);
		}

		/// <summary>
		/// This method will deserialize the instance data, using the version defined in the serialized
		/// string.
		/// </summary>
		/// <param name="sSerialized">The serialized string to deserialize.</param>
		public void DeSerialize(string sSerialized, ref int nVersion)
		{
			DeSerializeFromBitArray(sSerialized, out nVersion);
		}


		/// <summary>
		/// This method will deserialize the instance data from a byte array.
		/// </summary>
		/// <param name="oaSerialized">
		/// The byte array containing the serialized data.
		/// </param>
		public void DeSerializeFromByteArray(byte[] oaSerialized)
		{
			int nDummy = 0;

			DeSerializeFromByteArray(oaSerialized, ref nDummy);
		}

		/// <summary>
		/// This method will deserialize the instance data, using the version defined in the serialized
		/// string.
		/// </summary>
		/// <param name="oaSerialized">The serialized byte array to deserialize.</param>
		public void DeSerializeFromByteArray(byte[] oaSerialized, ref int nVersion)
		{
			DeSerializeFromBitArray(oaSerialized, out nVersion);
		}



		/// <summary>
		/// This method is the workhorse of the several overloaded deserialization methods.
		/// The phrase "bit array" is used but this method is able to take both a string and
		/// a byte array as input.  As this data is de-serialized, it is stored in the instance
		/// after this method completes so it can be acessed via "Get" methods.
		/// </summary>
		/// <param name="oSourceData">The source data to deserialize.</param>
		/// <param name="nVersion">The user-defined version of the source data.</param>
		private void DeSerializeFromBitArray(object oSourceData, out int nVersion)
		{
			enumType		oValueType = enumType.NotSet;
			ArrayList		oResults = new ArrayList();
			ArrayList		oStringObjects = new ArrayList();
			DSBitArray		oSerializedValues = null;
			object		oTempObj = null;
			object		oPassBackString = null;

			long		nValueType = 0;
			long		nClassVersion = 0;
			int			nNbrItemsFound = 0;
			int			nPosStringsStartAt = 0;
			int			nPos = 0;
	
	
			// Convert the string to a BitArray that we can manipulate
			oSerializedValues = new DSBitArray(0);
			oSerializedValues.SourceEntity = oSourceData;


			// Do some padding handling.  The total bits of a serialized string may not
			// be divisible by 8 which ensures the did not split any strings across multiple
			// bytes in storage.  This means that there may be some bits that were not used.
			// The padding bits were inserted at the beginning of the data, and the last
			// padding bit is always set to 1, so the first set bit marks where the real
			// data begins.

			for (nPos = 0; nPos < 8 && !oSerializedValues.Get(nPos); nPos++) ;
			nPos++;


			// Get the class version (enums won't work because the size is defined by a constant)
			nValueType = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cHEADER_CLASSVER_SIZESTORAGE_NUMOFBITS);
			nPos += m_cHEADER_CLASSVER_SIZESTORAGE_NUMOFBITS;
			if (nValueType != 1)
			{
				throw (new Exception(	"Unable to deserialize this object, it was " + 
					"serialized from version " + nValueType + ", which is not supported."));
			}


			// Get the user version
			nVersion = (int)DSBitArray.ConvertBitArrayToInt(
				oSerializedValues, nPos,
				m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS);
			m_nVersion = nVersion;
			nPos += m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS;


			// Walk through the variables and deserialize them
			while (nPos < oSerializedValues.Length)
			{
			
				nValueType = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cTYPESTORAGE_NUMBITS);
				oValueType = (enumType)nValueType;

				// If the data says we are at the end of the serialized string stop walking forward
				// as we could run off the end of the results.  This is commonly caused by truncation
				// of any trailing 0s.
				if (oValueType == enumType.EndOfTypes)
				{
					nPos += m_cTYPESTORAGE_NUMBITS;
					break;
				}


				// Call a method to reconstitute the data
				oTempObj = RetreiveVariable(ref oSerializedValues, ref nPos, ref oStringObjects);

				nNbrItemsFound++;
				oResults.Add(oTempObj);

			}


			// Convert the results to the m_oPrepValues object
			m_oPrepValues = new object[oResults.Count];
			for (int i = 0; i < oResults.Count; i++)
			{
				m_oPrepValues[i] = oResults[i];
			}


			// Combine the string data that had been stored separately with the deserialized data
			nPosStringsStartAt = (int)Math.Floor((double)(nPos / 8));
			oPassBackString = this;
			PassOutStringData(oSourceData, ref oPassBackString, ref nPosStringsStartAt);


		}


		/// <summary>
		/// This method is used to process a serialized string of data into a string and any addtional
		/// string data.  Basically, as DeSerialization occurs strings are stored separately so
		/// this method walks back through the serialized object in memory (or wherever it was
		/// loaded from in the case of a serialized string) and stitches the string back together
		/// with any other string data. This method will only work if it is called against the
		/// data after a called to "DeSerializeFromBitArray"
		/// </summary>
		/// <param name="oSourceData">The source data that will contain string components</param>
		/// <param name="oObject">The object being "stitched"</param>
		/// <param name="nPosStringsStartAt">The index of the string to "stitch" in this object</param>
		private void PassOutStringData(object oSourceData, ref object oObject, ref int nPosStringsStartAt)
		{
			ArrayList			oArr = null;
			StringData			oStr = null;
			DSSerialize oSerialized = null;
			string				sString = "";
			object				oSubObj = null;

			
			// Call recursively for lists and DSSerialize objects (containing enumerable
			// data so we need to keep walking until we find strings)
			if (GetTypeEnum(oObject) == enumType.List)
			{
				oArr = (ArrayList)oObject;

				for (int i = 0; i < oArr.Count; i++)
				{
					oSubObj = oArr[i];
					if (oSubObj != null)
					{
						PassOutStringData(oSourceData, ref oSubObj, ref nPosStringsStartAt);
						oArr[i] = oSubObj;
					}
				}
			}
			else if (GetTypeEnum(oObject) == enumType.Serialization)
			{
				oSerialized = (DSSerialize)oObject;
				for (int i = 0; i < oSerialized.NumberOfParamaters; i++)
				{
					oSubObj = oSerialized.Get(i);
					if (oSubObj != null)
					{
						PassOutStringData(oSourceData, ref oSubObj, ref nPosStringsStartAt);
						oSerialized.Set(i, oSubObj);
					}
				}
			}
			// If we find a string object, we now tell it what string it is and where
			// the beginning of the string is in the serialized object.  Strings do
			// not need their own storage of where the string starts, we just keep track
			// of how many characters there should be, so if we find three string castables
			// in one serialized string we can guess that each one takes up the next few
			// characters.
			else if (oObject.GetType() == typeof(StringData))
			{
				oStr = (StringData)oObject;


				if (oSourceData.GetType() == typeof(string))
				{

					string sSourceString = (string)oSourceData;
			
					sString = sSourceString.Substring(nPosStringsStartAt, (int)(oStr.m_nStrLen) );
					nPosStringsStartAt += (int)(oStr.m_nStrLen);
				}
				else if (oSourceData.GetType() == typeof(byte[]))
				{
					char[] oCharArr = new char[oStr.m_nStrLen];
					byte[] oByteArr = (byte[])oSourceData;
					Decoder oDecoder = Encoding.UTF8.GetDecoder();
					// The string is UTF-8 (m_nStrLen counts its characters): bytes are read until they are all in
					for(int i = 0; i < oStr.m_nStrLen; nPosStringsStartAt++)
					{
						i += oDecoder.GetChars(oByteArr, nPosStringsStartAt, 1, oCharArr, i);
					}

					sString = new string(oCharArr);
				}
				

				oObject = sString;
			}

		}		


		/// <summary>
		/// This method will retireve data stored using the "StoreVariable" method.
		/// </summary>
		/// <param name="oSerializedValues">The bit array that contains the serialized data.</param>
		/// <param name="nPos">The position in the bit array to start looking at.</param>
		/// <param name="oStringObjects"> The list of string castables that will be updated with string lengths.</param>
		/// <returns>The deserialized object.</returns>
		private object RetreiveVariable(ref DSBitArray oSerializedValues, ref int nPos, ref ArrayList oStringObjects)
		{
			enumType		oValueType = enumType.NotSet;
			object		oTempObj = null;
			long		nIsList = 0;
			long		nVariable = 0;
			long		nWholeNbr = 0;
			long		nNbrItemsFound = 0;
			double		nWholeFull = 0;
			double		nDecFull = 0;
			StringData		oStr = null;
			ArrayList		oArr = null;
			DSSerialize userSerializedObj = null;
			int			nSubVersion = 0;


			nVariable = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cTYPESTORAGE_NUMBITS);
			oValueType = (enumType)nVariable;
			nPos += m_cTYPESTORAGE_NUMBITS;


			if (oValueType == enumType.LongZero)
			{
				oTempObj = (long)0;
			}
			else if (oValueType == enumType.IntZero)
			{
				oTempObj = (int)0;
			}
			else if (oValueType == enumType.DoubleZero)
			{
				oTempObj = (double)0;
			}
			else if (oValueType == enumType.FloatZero)
			{
				oTempObj = (float)0;
			}
			else if (oValueType == enumType.List || oValueType == enumType.Serialization)
			{
				if (oValueType == enumType.Serialization)
				{
					// First handle user-defined serialization versioning
					nIsList = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 1);
					nPos += 1;

					if (nIsList == 1)
					{

						// Update the internal version for this serilation subset to the user-defined
						// version that it was serialized at
						nSubVersion = (int)DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS);
						nPos += m_cHEADER_USERVER_SIZESTORAGE_NUMOFBITS;
						
					}
				}


				// Handle list
				nNbrItemsFound = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, m_cHEADER_NUMELEMENTS_SIZESTORAGE_NUMOFBITS);
				nPos += (int)m_cHEADER_NUMELEMENTS_SIZESTORAGE_NUMOFBITS;
				oArr = new ArrayList();
				userSerializedObj = new DSSerialize(nSubVersion);

				
				for (int i = 0; i < nNbrItemsFound; i++)
				{
					oTempObj = RetreiveVariable(ref oSerializedValues, ref nPos, ref oStringObjects);

					if (oValueType == enumType.List)
					{
						oArr.Add(oTempObj);
					}
					else if (oValueType == enumType.Serialization)
					{
						userSerializedObj.Set(i, oTempObj);
					}
				}


				if (oValueType == enumType.List)
				{
					oTempObj = oArr;
				}
				else if (oValueType == enumType.Serialization)
				{
					oTempObj = userSerializedObj;
				}
			}
			else if (oValueType == enumType.Int || oValueType == enumType.Long)
			{
				// Read in the dynamic sign
				nWholeNbr = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 1);
				nPos += 1;
								
				
				oTempObj = RetreiveDynamicInt(	(int)m_cINTLONG_INTSIZESTORAGE_NUMOFBITS, 
					ref oSerializedValues, 
					ref nPos);

				if (oValueType == enumType.Int)
				{
					oTempObj = System.Convert.ToInt32(oTempObj);
				}
				else
				{
					oTempObj = System.Convert.ToInt64(oTempObj);
				}

				if (nWholeNbr == 1)
				{
					if (oValueType == enumType.Int)
					{
						oTempObj = System.Convert.ToInt32(oTempObj) * -1;
					}
					else
					{
						oTempObj = System.Convert.ToInt64(oTempObj) * -1;
					}
				}
			}
			else if (oValueType == enumType.Double || oValueType == enumType.Float)
			{
				// Read in the dynamic sign
				nWholeNbr = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, 1);
				nPos += 1;

			
				oTempObj = RetreiveDynamicInt(	(int)m_cDOUBLE_INTSIZESTORAGE_NUMOFBITS, 
					ref oSerializedValues, 
					ref nPos);
				nWholeFull = System.Convert.ToDouble(oTempObj);
				oTempObj = RetreiveDynamicInt(	(int)m_cDOUBLE_DECSIZESTORAGE_NUMOFBITS, 
					ref oSerializedValues, 
					ref nPos);
				nDecFull = System.Convert.ToDouble(oTempObj);
				nDecFull /= System.Math.Pow(10, m_cDOUBLE_DECPRECISION_NUMOFPLACES);
								
				oTempObj = nWholeFull + nDecFull;

				if (oValueType == enumType.Double)
				{
					oTempObj = System.Convert.ToDouble(oTempObj);
				}
				else
				{
					oTempObj = (float)(System.Convert.ToDouble(oTempObj));
				}

				if (nWholeNbr == 1)
				{
					if (oValueType == enumType.Double)
					{
						oTempObj = System.Convert.ToDouble(oTempObj) * -1;

					}
					else
					{
						oTempObj = ((float)(System.Convert.ToDouble(oTempObj)) * -1);
					}
				}

			}
			else if (oValueType == enumType.String)
			{
				oStr = new StringData();
				
				oTempObj = RetreiveDynamicInt(	(int)m_cSTRING_LENSTORAGE_NUMOFBITS, 
					ref oSerializedValues, 
					ref nPos);
				oStr.m_nStrLen  = (long)oTempObj;

				oTempObj = oStr;
			}
			else if (oValueType == enumType.Bool)
			{
				oTempObj = oSerializedValues.Get(nPos);
				nPos += 1;
			}
			else if (oValueType == enumType.NotSet)
			{
				oTempObj = null;
			}

	
			return oTempObj;

		}
		

		/// <summary>
		/// This method will return a dynamic width integer (64 bit maximum) that is
		/// stored in the specified bitmap and bitset position.
		/// </summary>
		/// <param name="nFixedStorage">The number of bits used to store the bit length of the integer.</param>
		/// <param name="oSerializedValues">The BitArray that contains the serialized data.</param>
		/// <param name="nPos">The current position in the BitArray.</param>
		/// <returns>The retreived dynamic width integer.</returns>
		private long RetreiveDynamicInt(int nFixedStorage, ref DSBitArray oSerializedValues, ref int nPos)
		{
			long		nReturnVal = 0;
			long		nStorageLen = 0;

			// Retreive the length in bits of the integer to retreive
			nStorageLen = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, nFixedStorage);
			nPos += nFixedStorage;

			// Retrieve that nuber of bits and convert it to an integer
			nReturnVal = DSBitArray.ConvertBitArrayToInt(oSerializedValues, nPos, nStorageLen);
			nPos += (int)nStorageLen;

			return nReturnVal;
		}


		#endregion

		#region IEnumerable Implementation

		public System.Collections.IEnumerator GetEnumerator()
		{
			Reset();
			return (this);
		}

		public bool MoveNext()
		{
			if (m_nCurrentEnumeratorIndex < m_oPrepValues.Length)
			{
				m_nCurrentEnumeratorIndex++;
				return true;
			}
			else
			{
				return false;
			}
			
		}

		public object Current
		{
			get
			{
				return m_oPrepValues[m_nCurrentEnumeratorIndex - 1];
			}
		}

		public void Reset()
		{
			m_nCurrentEnumeratorIndex = 0;
		}

		#endregion

		#region Get/Set Methods (and private variables)

		int m_nVersion = 0;
		int m_nCurrentEnumeratorIndex = 0;
		object[] m_oPrepValues;

		/// <summary>
		/// This method will set a variable in the storage bin.
		/// </summary>
		/// <param name="nIndex">The storage bin to use</param>
		/// <param name="oValue">The object to store</param>
		public void Set(int nIndex, object oValue)
		{
			object[] oReferenceArray = null;

			if (nIndex >= m_oPrepValues.Length)
			{
				oReferenceArray = new object[nIndex + 1];

				for (int i = 0; i < m_oPrepValues.Length; i++)
				{
					oReferenceArray[i] = m_oPrepValues[i];
				}

				m_oPrepValues = oReferenceArray;
			}

			m_oPrepValues[nIndex] = oValue;
		}

		/// <summary>
		/// This method will add a list to the specified storage index.
		/// </summary>
		/// <param name="nIndex">The storage index to use.</param>
		public void SetList(int nIndex)
		{
			// Fake out the back end by adding an empty list
			Set(nIndex, new ArrayList());
		}

		/// <summary>
		/// This method will add an item to the list at the specified storage index.
		/// </summary>
		/// <param name="nIndex">The storage index to use.</param>
		/// <param name="oValue">The object to add to the list.</param>
		public void SetListItem(int nIndex, object oValue)
		{
			object oContents = null;
			ArrayList oContentsOut = null;


			// Get the list (do some error handling
			oContents = Get(nIndex);
			if (GetTypeEnum(oContents) != enumType.List)
			{
				throw new Exception("Item " + nIndex + " is not a list.");
			}


			// It is! Add the value
			oContentsOut = (ArrayList)oContents;
			oContentsOut.Add(oValue);
			Set(nIndex, oContentsOut);

		}


		/// <summary>
		/// This method will return an object stored at the specified bin.
		/// </summary>
		/// <param name="nIndex">The nIndex to get the value from.</param>
		/// <returns>The object stored at the bin.</returns>
		public object Get(int nIndex)
		{
			return Get(nIndex, null);
		}

		/// <summary>
		/// This method will return an object stored at the specified bin, or a default
		/// object if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="oDefaultIfNotFound">The object to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The object stored at the bin index, or what was passed in</returns>
		public object Get(int nIndex, object oDefaultIfNotFound)
		{
			if (nIndex < 0  ||  nIndex >= m_oPrepValues.Length  ||  m_oPrepValues[nIndex] == null)
			{
				return oDefaultIfNotFound;
			}
			else
			{
				return m_oPrepValues[nIndex];
			}
		}


		/// <summary>
		/// This method will return an integer stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the int from.</param>
		/// <returns>The integer stored at the bin</returns>
		public int GetInt(int nIndex)
		{
			return GetInt(nIndex, 0);
		}

		/// <summary>
		/// This method will return an integer stored at the specified bin, or a default
		/// value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="nDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The integer stored at the bin index, or what was passed in.</returns>
		public int GetInt(int nIndex, int nDefaultIfNotFound)
		{
			return (int)(Get(nIndex, nDefaultIfNotFound));

		}

		/// <summary>
		/// This method will return a string stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the string from.</param>
		/// <returns>The string stored at the bin</returns>
		public string GetString(int nIndex)
		{
			return (string)(Get(nIndex, ""));
		}

		/// <summary>
		/// This method will return a string stored at the specified bin, or a default
		/// value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="sDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The string stored at the bin index, or what was passed in.</returns>
		public string GetString(int nIndex, string sDefaultIfNotFound)
		{
			return (string)(Get(nIndex, sDefaultIfNotFound));
		}

		/// <summary>
		/// This method will return a double stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the double from.</param>
		/// <returns>The double stored at the bin</returns>
		public double GetDouble(int nIndex)
		{
			return (double)(Get(nIndex, (double)0));
		}

		/// <summary>
		/// This method will return a double stored at the specified bin, or a default
		/// value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="nDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The double stored at the bin index, or what was passed in.</returns>
		public double GetDouble(int nIndex, double nDefaultIfNotFound)
		{
			return (double)(Get(nIndex, nDefaultIfNotFound));
		}

		/// <summary>
		/// This method will return a single-precision floating-point number stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the single from.</param>
		/// <returns>The float stored at the bin</returns>
		public float GetFloat(int nIndex)
		{
			return (float)(Get(nIndex, (float)0));
		}

		/// <summary>
		/// This method will return a single-precision floating-point stored at the specified bin,
		/// or a default value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="nDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The single-precision floating-point stored at the bin index, or what was passed in.</returns>
		public float GetFloat(int nIndex, float nDefaultIfNotFound)
		{
			return (float)(Get(nIndex, nDefaultIfNotFound));
		}

		/// <summary>
		/// This method will return a long integer stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the long integer from.</param>
		/// <returns>The long integer stored at the bin</returns>
		public long GetLong(int nIndex)
		{
			return (long)(Get(nIndex, (long)0));
		}

		/// <summary>
		/// This method will return a long integer stored at the specified bin,
		/// or a default value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="nDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The long integer stored at the bin index, or what was passed in.</returns>
		public long GetLong(int nIndex, long nDefaultIfNotFound)
		{
			return (long)(Get(nIndex, nDefaultIfNotFound));
		}

		/// <summary>
		/// This method will return a boolean value stored at the specified bin
		/// </summary>
		/// <param name="nIndex">The nIndex to get the bool from.</param>
		/// <returns>The boolean value stored at the bin</returns>
		public bool GetBool(int nIndex)
		{
			return (bool)(Get(nIndex, (bool)false));
		}

		/// <summary>
		/// This method will return a boolean value stored at the specified bin,
		/// or a default value if the bin is empty.
		/// </summary>
		/// <param name="nIndex">The bin index to fetch data from.</param>
		/// <param name="bDefaultIfNotFound">The value to return if "nIndex" is off limits, or empty.</param>
		/// <returns>The boolean value stored at the bin index, or what was passed in.</returns>
		public bool GetBool(int nIndex, bool bDefaultIfNotFound)
		{
			return (bool)(Get(nIndex, bDefaultIfNotFound));
		}


		/// <summary>
		/// This method will return a list atored at the spoecified bin.
		/// </summary>
		/// <param name="nIndex">The nIndex to get the list from.</param>
		/// <returns>The list stored at the bin</returns>
		public ArrayList GetList(int nIndex)
		{
			object oContents = null;
			ArrayList oContentsOut = null;


			// Get the list (do some error handling
			oContents = Get(nIndex);
			if (GetTypeEnum(oContents) != enumType.List)
			{
				throw new Exception("Item " + nIndex + " is not a list.");
			}


			// It is! Return the contents
			oContentsOut = (ArrayList)oContents;
			return oContentsOut;

		}

		/// <summary>
		/// This method will return all of the values as an arraylist.
		/// </summary>
		/// <returns>The ArrayList that cotains all of the items contained in this deserialized object.</returns>
		public ArrayList GetValuesAsArrayList()
		{
			ArrayList oTempReturn = new ArrayList();

			for (int i = 0; i < this.NumberOfParamaters; i++)
			{
				oTempReturn.Add(Get(i));
			}

			return oTempReturn;

		}

		/// <summary>
		/// This method will return the enum type at a given instance index.
		/// </summary>
		/// <param name="nIndex">The index to fetch the type.</param>
		/// <returns>The enumeration type at that location.</returns>
		public enumType GetTypeEnum(int nIndex)
		{
			object oValue = null;

			oValue = Get(nIndex);

			return GetTypeEnum(oValue);

		}


		/// <summary>
		/// This method will tell what time of data was stored in the parameter.
		/// </summary>
		/// <param name="oValue">A variable.</param>
		/// <returns>An enumeration of the data inspected.</returns>
		public static enumType GetTypeEnum(object oValue)
		{
			enumType oTempReturn = enumType.NotSet;

			if (oValue == null)
			{
				oTempReturn = enumType.NotSet;
			}
			else if (oValue.GetType() == typeof(DSSerialize))
			{
				oTempReturn = enumType.Serialization;
			}
			else if (oValue.GetType() == typeof(System.Int64))
			{
				if ((long)oValue == 0)
				{
					oTempReturn = enumType.LongZero;
				}
				else
				{
					oTempReturn = enumType.Long;
				}
			}
			else if (oValue.GetType() == typeof(System.Int32))
			{
				if ((int)oValue == 0)
				{
					oTempReturn = enumType.IntZero;
				}
				else
				{
					oTempReturn = enumType.Int;
				}
			}
			else if (oValue.GetType() == typeof(System.Double))
			{
				if ((double)oValue == 0)
				{
					oTempReturn = enumType.DoubleZero;
				}
				else
				{
					oTempReturn = enumType.Double;
				}
			}
			else if (oValue.GetType() == typeof(System.String))
			{
				oTempReturn = enumType.String;
			}
			else if (oValue.GetType() == typeof(System.Boolean))
			{
				oTempReturn = enumType.Bool;
			}
			else if (oValue.GetType() == typeof(System.Collections.ArrayList))
			{
				oTempReturn = enumType.List;
			}
			else if (oValue.GetType() == typeof(System.Single))
			{
				if ((float)oValue == 0)
				{
					oTempReturn = enumType.FloatZero;
				}
				else
				{
					oTempReturn = enumType.Float;
				}
			}

			return oTempReturn;

		}

		#endregion

		#region Properties

		/// <summary>
		/// This read-only property will get the number of paramaters contained
		/// in this serialized class (or the deserialize serialized class).
		/// </summary>
		public long NumberOfParamaters
		{
			get { return m_oPrepValues.Length; }
		}

		/// <summary>
		/// This read-only property will return the version number of the last
		/// round of serialization or deserialization.
		/// </summary>
		public long Version
		{
			get { return m_nVersion; }
		}

		#endregion

		/// <summary>
		/// This method will perform some crude speed and efficiency tests to see the 
		/// average size and speed of two sample serialization and deserialization
		/// operations.
		/// </summary>
		/// <param name="nNumTestsToRun">The number of tests to run.</param>
		/// <returns>The results of the test as a string (with tabbed columns).</returns>
		public string PerformSpeedAndSizeTests(int nNumTestsToRun)
		{
			string				sReturn = "";
			string				sReturnSub1 = "";
			string				sReturnSub2 = "";
			string				tempStr1 = "";
			string				tempStr2 = "";
			string				errStr = "";


			// Initialize
			int nLenMultipler = 100 + nNumTestsToRun;
			int nLenMultipler2 = 100 + nNumTestsToRun;



			// Initialize datetime vars
			DSSerialize testSerial = null;
			DSSerialize testSerial2 = null;
			DateTime dtOne = DateTime.MinValue;
			DateTime dtTwo = DateTime.MinValue;
			DateTime dtThree = DateTime.MinValue;
			DateTime dtFour = DateTime.MinValue;
			TimeSpan tsOne = TimeSpan.MinValue;
			TimeSpan tsTwo = TimeSpan.MinValue;


			// Format strings
			sReturn = "Test                       Old Time       New Time         Old Size      New Size";
			sReturn += "\n----------------------------------------------------------------------------------";

			// STRING PERFORMANCE CHECKS

			for (int i = 1; i < 4000; i *= 2)
			{
				testSerial = new DSSerialize();

				dtOne = DateTime.Now;
				for (int j = 0; j < nLenMultipler; j++)
				{
					for (int c = 0; c < i; c++)
					{
						testSerial.Set(c, "Whats up buddy?!");
					}
				}
				tempStr1 = testSerial.Serialize();
				dtTwo = DateTime.Now;

				tsOne = dtTwo - dtOne;
	
		
				dtThree = DateTime.Now;
				for (int j = 0; j < nLenMultipler; j++)
				{
					tempStr2 = "";
					for (int c = 0; c < i; c++)
					{
						tempStr2 += "[SEP]" + "Whats up buddy?!";
					}
				}
				dtFour = DateTime.Now;
				tsTwo = dtFour - dtThree;
	
	
				sReturnSub1 = sReturnSub1 + 
					"\n" + 
					i.ToString("0000") + " Ser Strings:      " +
					tsTwo.TotalSeconds.ToString("00.0000") + 
					"       " + 
					tsOne.TotalSeconds.ToString("00.0000") + 
					"           " + 
					tempStr2.Length.ToString("00000") + 
					"        " + 
					tempStr1.Length.ToString("00000") + 
					"       ";


				testSerial2 = new DSSerialize();

				dtOne = DateTime.Now;
				for (int j = 0; j < nLenMultipler; j++)
				{
					testSerial2.DeSerialize(tempStr1);
				}
				dtTwo = DateTime.Now;
	
				tsOne = dtTwo - dtOne;


				// Check results...
				errStr = "";
				for (int c = 0; c < i; c++)
				{
					if (testSerial.GetString(c) != testSerial2.GetString(c))
					{
						errStr = "    - Error on " + c.ToString();
					}
				}


		
				dtThree = DateTime.Now;
				for (int j = 0; j < nLenMultipler; j++)
				{
					DSMisc.Split(tempStr2, "[SEP]");
				}
				dtFour = DateTime.Now;
				tsTwo = dtFour - dtThree;
	
	
				sReturnSub2 = sReturnSub2 + 
					"\n" + 
					i.ToString("0000") + " DeS Strings:      " +
					tsTwo.TotalSeconds.ToString("00.0000") + 
					"       " + 
					tsOne.TotalSeconds.ToString("00.0000") + 
					errStr;
			}

	
			sReturn = sReturn + 
				sReturnSub1 +
				"\n----------------------------------------------------------------------------------" +
				sReturnSub2 +
				"\n----------------------------------------------------------------------------------";
			sReturnSub1 = "";
			sReturnSub2 = "";
		

			// MIXED

			for (int i = 1; i < 400; i *= 2)
			{
				testSerial = new DSSerialize();

				dtOne = DateTime.Now;
				for (int j = 0; j < nLenMultipler2; j++)
				{
					for (int c = 0; c < i; c += 1)
					{
						testSerial.Set((c*12)+0, "Hello");
						testSerial.Set((c*12)+1, (float)1.5);
						testSerial.Set((c*12)+2, (double)2.75);
						testSerial.Set((c*12)+3, true);
						testSerial.Set((c*12)+4, 3);
						testSerial.Set((c*12)+5, (long)4);
						testSerial.Set((c*12)+6, "Goodbye");
						testSerial.Set((c*12)+7, (float)-5.5);
						testSerial.Set((c*12)+8, -6.75);
						testSerial.Set((c*12)+9, false);
						testSerial.Set((c*12)+10, (int)-7);
						testSerial.Set((c*12)+11, (long)-8);
					}
				}
				tempStr1 = testSerial.Serialize();
				dtTwo = DateTime.Now;

				tsOne = dtTwo - dtOne;
	
		
				dtThree = DateTime.Now;
				for (int j = 0; j < nLenMultipler2; j++)
				{
					tempStr2 = "";
					for (int c = 0; c < i; c += 1)
					{
						tempStr2 += "[SEP]" + "Hello";
						tempStr2 += "[SEP]" + (float)1.5;
						tempStr2 += "[SEP]" + (double)2.75;
						tempStr2 += "[SEP]" + true;
						tempStr2 += "[SEP]" + (int)3;
						tempStr2 += "[SEP]" + (long)4;
						tempStr2 += "[SEP]" + "Goodbye";
						tempStr2 += "[SEP]" + (float)-5.5;
						tempStr2 += "[SEP]" + -6.75;
						tempStr2 += "[SEP]" + false;
						tempStr2 += "[SEP]" + (int)-7;
						tempStr2 += "[SEP]" + (long)-8;
					}
				}
				dtFour = DateTime.Now;
				tsTwo = dtFour - dtThree;
	
	
				sReturnSub1 = sReturnSub1 + 
					"\n" + 
					i.ToString("0000") + " Ser Mixed:       " +
					tsTwo.TotalSeconds.ToString("00.0000") + 
					"       " + 
					tsOne.TotalSeconds.ToString("00.0000") + 
					"           " + 
					tempStr2.Length.ToString("00000") + 
					"        " + 
					tempStr1.Length.ToString("00000") + 
					"       ";


				testSerial2 = new DSSerialize();

				dtOne = DateTime.Now;
				for (int j = 0; j < nLenMultipler2; j++)
				{
					testSerial2.DeSerialize(tempStr1);
				}
				dtTwo = DateTime.Now;
	
				tsOne = dtTwo - dtOne;


				// Check results...
				errStr = "";
				for (int c = 0; c < i; c += 1)
				{

					if (testSerial2.GetString((c*12)+0) != testSerial.GetString((c*12)+0)
						||  testSerial2.GetFloat((c*12)+1) != testSerial.GetFloat((c*12)+1)
						||  testSerial2.GetDouble((c*12)+2) != testSerial.GetDouble((c*12)+2)
						||  testSerial2.GetBool((c*12)+3) != testSerial.GetBool((c*12)+3)
						||  testSerial2.GetInt((c*12)+4) != testSerial.GetInt((c*12)+4)
						||  testSerial2.GetLong((c*12)+5) != testSerial.GetLong((c*12)+5)
						||  testSerial2.GetString((c*12)+6) != testSerial.GetString((c*12)+6)
						||  testSerial2.GetFloat((c*12)+7) != testSerial.GetFloat((c*12)+7)
						||  testSerial2.GetDouble((c*12)+8) != testSerial.GetDouble((c*12)+8)
						||  testSerial2.GetBool((c*12)+9) != testSerial.GetBool((c*12)+9)
						||  testSerial2.GetInt((c*12)+10) != testSerial.GetInt((c*12)+10)
						||  testSerial2.GetLong((c*12)+11) != testSerial.GetLong((c*12)+11)
						)
					{
						errStr = "    - Error on " + c.ToString();
					}
				}



		
				dtThree = DateTime.Now;
				for (int j = 0; j < nLenMultipler2; j++)
				{
					DSMisc.Split(tempStr2, "[SEP]");
				}
				dtFour = DateTime.Now;
				tsTwo = dtFour - dtThree;
	
	
				sReturnSub2 = sReturnSub2 + 
					"\n" + 
					i.ToString("0000") + " DeS Mixed:       " +
					tsTwo.TotalSeconds.ToString("00.0000") + 
					"       " + 
					tsOne.TotalSeconds.ToString("00.0000") + 
					errStr;
			}

	
			sReturn = sReturn + 
				sReturnSub1 +
				"\n----------------------------------------------------------------------------------" +
				sReturnSub2 +
				"\n----------------------------------------------------------------------------------";



			return sReturn;

		}




	}


}
