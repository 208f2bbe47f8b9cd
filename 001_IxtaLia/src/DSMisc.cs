namespace IxtaLia
{
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Security;
	using System.Runtime.InteropServices;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Text.RegularExpressions;
	using System.Net;
	using System.Text;
    using Microsoft.DirectX.DirectInput;
	using Microsoft.DirectX.Direct3D;

	//by definition, without the serializable attribute, no one
	//can use the remoting sevices
	[Serializable()]
	public class DSMisc
	{
		//this is a unique way of importing a dll and calling the functions directly
		[DllImport("kernel32", SetLastError=false)]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool QueryPerformanceCounter(ref long nPerformanceCount);

		/// <summary>
		/// With SetLastError=false, Marshal.GetLastWin32Error carries nothing from these calls.
		/// SuppressUnmanagedCodeSecurity skips the per-call security stack walk; both attributes
		/// apply to both imports.
		/// </summary>
		[DllImport("kernel32", SetLastError=false)]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool QueryPerformanceFrequency(ref long nPerformanceFrequency);

		//private variable section
		private static System.Random m_oRand;
		/// <summary>
		/// Holds the last seed handed to System.Random. A fresh seed equal to it is bumped by one
		/// so two seeds in a row never match.
		/// </summary>
		private static long m_nLastRandomTick;

        /// <summary>
        /// This function will return the performance counter, this is the number of ticks available in
        /// the cpu since the machine was booted
        /// </summary>
        /// <returns></returns>
        public static long GetQueryPerformanceCounter()
        {
            long nPerf = 0;
            // A false return from the API becomes an exception, so callers never see the 0 the
            // variable starts with.
            if (QueryPerformanceCounter(ref nPerf) == false)
                throw new Exception("Error:  Unable to process QueryPerformanceCounter.");

            return nPerf;
        }
        /// <summary>
        /// This function will determine the number of ticks per seconds, this number can be used
        /// in calculating time intervales.
        /// </summary>
        /// <returns></returns>
        public static long GetQueryPerformanceFrequency()
        {
            // Elapsed seconds are the counter difference divided by this value. With a frequency
            // of 10,000,000, a difference of 25,000,000 ticks is 2.5 seconds.
            long lFreq = 0;
            if (QueryPerformanceFrequency(ref lFreq) == false)
                throw new Exception("Error:  Unable to process QueryPerformanceFrequency.");

            return lFreq;
        }
        /// <summary>
        /// this function will generate a random integer value between two numbers
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int GetRnd(int nLow, int nHigh) 
        {
            int nRet = 0;
            try
            {
                InitializeRandomGenerator();

                // Random.Next excludes its upper bound, hence the +1. GetRnd(1, 6) calls Next(1,
                // 7) and returns 1 to 6 inclusive, and GetRnd(6, 1) gives the same range. If the
                // larger bound is int.MaxValue, the +1 wraps to int.MinValue, Next throws, and the
                // failure comes out as the wrapped exception below.
                if (nLow > nHigh)
                    nRet = m_oRand.Next(nHigh, (nLow + 1));
                else
                    nRet = m_oRand.Next(nLow, (nHigh + 1));
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.GetRnd Failed.", e);
            }
            return nRet;
        }
        /// <summary>
        /// this function will generate a random double value between two numbers
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static double GetRnd(double nLow, double nHigh)
		{
			// If either bound is NaN, every comparison below is false and 0 is returned. Equal
			// bounds return that bound.
			double nRet = 0;
			double nMult = 0;

			try
			{
				InitializeRandomGenerator();

				// This branch handles spans that cross zero. GetRnd(-2.0, 3.0) has nMult = 2 + 3 =
				// 5 and returns r * 5 - 2, in [-2, 3). All four branches give a value from the
				// smaller bound up to, but never including, the larger one, because NextDouble
				// stays below 1.0.
				if (nLow < 0 && nHigh >= 0)
				{
					nMult = (nLow * -1) + nHigh;
					nRet = GetRnd();
					nRet = (nRet * nMult) + nLow;
				}
				else if (nLow >= 0 && nHigh < 0)
				{
					// A reversed span crossing zero: GetRnd(3.0, -2.0) also gives nMult = 5 and r
					// * 5 - 2.
					nMult = (nHigh * -1) + nLow;
					nRet = GetRnd();
					nRet = (nRet * nMult) + nHigh;
				}
				else if (nLow > nHigh)
				{
					// Reversed bounds of the same sign: GetRnd(8.0, 5.0) gives nMult = 3 and r * 3
					// + 5, in [5, 8).
					nMult = nLow - nHigh;
					nRet = GetRnd();
					nRet = (nRet * nMult) + nHigh;
				}
				else if (nHigh >= nLow)
				{
					// Also covers two negative bounds in order: GetRnd(-8.0, -5.0) gives r * 3 -
					// 8, in [-8, -5).
					nMult = nHigh - nLow;
					nRet = GetRnd();
					nRet = (nRet * nMult) + nLow;
				}
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.GetRnd Failed.", e);
			}
			return nRet;
		}

        /// <summary>
        /// this function will generate a random float value
        /// </summary>
        public static double GetRnd()
		{
			double dRet = 0;
				
			try
			{
				//	Initialize the random number generator if necessary
				InitializeRandomGenerator();

				// NextDouble returns values in [0.0, 1.0).
				dRet = m_oRand.NextDouble();
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.GetRnd Failed.", e);
			}
			return dRet;
		}

        //this will prepare the random generator to function
		private static void InitializeRandomGenerator()
		{
			// DateTime.Now.Ticks is a long, and the cast keeps only its low 32 bits, so the seed
			// can be negative.
			int nSeedNumber=0;

			try
			{
				// The generator is built once and then shared by every GetRnd overload, so later
				// calls continue one sequence instead of re-seeding.
				if(m_oRand==null)
				{
					//	Seed the random number generator with the system time ticks.
					nSeedNumber = (int)System.DateTime.Now.Ticks;

					//	Check to make sure the tick counter has incremented from the
					//	last time.
					if (m_nLastRandomTick == nSeedNumber)
						nSeedNumber = nSeedNumber + 1;

                    // Seeding goes through the overload so the seed is recorded in
                    // m_nLastRandomTick.
                    InitializeRandomGenerator (nSeedNumber);
				}

			}
			catch(Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.InitializeRandomGenerator Failed.", e);
			}


		}

        //this will prepare the random generator to function using a seed number
        private static void InitializeRandomGenerator(int nSeedNumber)
        {
            // The same seed always yields the same sequence from System.Random.
            try
            {
                //  Save the seed number so we can check to make sure it is not
                //  the same on the next time around.
                m_nLastRandomTick = nSeedNumber;

                //	Create the new random number generator using the new seed entry.
                m_oRand = new System.Random(nSeedNumber);
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.InitializeRandomGenerator Failed.", e);
            }


        }


        /// <summary>
        /// This function will unite a string array into a single string, pieces
        /// will be seperated by the sDelimiter that is provided
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="sDelimiter"></param>
        /// <returns></returns>
        public static string Join(string[] saPeices, string sDelimiter)
		{
			// A delimiter is added only once something non-empty has been written, so leading
			// empty pieces vanish: {"", "a"} joins to "a", while {"a", "", "b"} with "," gives
			// "a,,b". A null array throws an unwrapped NullReferenceException.
			string sResult="";
			for (int i=0; i<saPeices.Length; i++)
			{
				if(sResult.Length>0)
					sResult+=sDelimiter;

				sResult+=saPeices[i];
			}
			return sResult;
		}

        /// <summary>
        /// This function will take a string and split it into pieces, a delimiter is used to seperate
        /// the pieces.  This is always returns a valid array
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="sDelimiter"></param>
        /// <returns></returns>
        public static string[] Split(string sSource, string sDelimiter)
		{

			ArrayList oArray = new ArrayList();
            
			string sSave = sSource;
			string sFirst = "";
			string[] sRet=null;

			try
			{
                // A null source gives an empty array, and a source without the delimiter gives a
                // one-element array holding it, so the result is never null.
                if (sSave != null)
                {
                    //make sure there is only at least one match
                    if (sSave.IndexOf(sDelimiter) > -1)
                    {
                        //this is not a good way to do this, but it's fast and it works.
                        while (sSave.IndexOf(sDelimiter) > -1)
                        {
                            // Each pass cuts off the text before the next delimiter. A trailing
                            // delimiter leaves an empty last piece, so Split("a,b,", ",") gives
                            // {"a", "b", ""} and Split(",a", ",") gives {"", "a"}.
                            int nIndex = sSave.IndexOf(sDelimiter);
                            sFirst = sSave.Substring(0, nIndex);
                            sSave = sSave.Substring(nIndex + sDelimiter.Length);
                            oArray.Add(sFirst);

                            // The remainder is added exactly once, on the pass where no delimiter
                            // is left, which is also the pass that ends the loop.
                            if (sSave.IndexOf(sDelimiter) == -1)
                                oArray.Add(sSave);
                        }

                        long nCount = oArray.Count;
                        sRet = new string[nCount];

                        for (int i = 0; i < nCount; i++)
                        {
                            sRet[i] = (string)oArray[i];
                        }
                    }
                    else  //not a match
                    {
                        sRet = new string[1];
                        sRet[0] = sSave;
                    }
                }
                //return nothing
                else
                {
                    sRet = new string[0];
                }
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Split Failed.", e);
			}
			return sRet;
		}

        /// <summary>
        /// This function will return a unique GUID string, it can have a preface if needed
        /// </summary>
        /// <param name="sPreface"></param>
        /// <returns></returns>
        public static string GetGUID(string sPreface)
		{
			string sRet = "";
			
			//get the date
			DateTime dateNow = System.DateTime.Now;

			try
			{
				// Guid.ToString() uses the 36-character hyphenated lowercase form, so the result
				// is the preface plus 36 characters. A null preface concatenates as empty.
				Guid nGUID = Guid.NewGuid();
				sRet = sPreface + nGUID.ToString();
			}
			catch(Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.GetGUID Failed.", e);
			}
			return sRet;
		}
        /// <summary>
        /// This function will return a unique GUID string
        /// </summary>
        /// <param name="sPreface"></param>
        /// <returns></returns>
        public static string GetGUID()
		{
			string sRet = "";
			
			try
			{
				sRet = GetGUID("");
			}
			catch(Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.GetGUID Failed.", e);
			}
			return sRet;
		}

        /// <summary>
        /// This function can be used to display an open file dialog
        /// </summary>
        /// <param name="sFilters"></param>
        /// <param name="sFileName"></param>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static string OpenFile(string sFilters, string sFileName, string sPath)
		{
			string sRet = "";

			try
			{
				sRet = OpenFile(sFilters, sFileName, sPath, "Open File");
			}
			catch(Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.OpenFile Failed.", e);
			}


			return sRet;
		}
        /// <summary>
        /// This function can be used to display an open file dialog, the title of the form can be set
        /// </summary>
        /// <param name="sFilters"></param>
        /// <param name="sFileName"></param>
        /// <param name="sPath"></param>
        /// <param name="sTitle"></param>
        /// <returns></returns>
        public static string OpenFile(string sFilters, string sFileName, string sPath, string sTitle)
		{
			OpenFileDialog oFileDialog = null;
			FileInfo fFile = null;
			string sRet="";

			try
			{
				oFileDialog = new OpenFileDialog();
				oFileDialog.Filter = sFilters;
				oFileDialog.FileName = sFileName;
				oFileDialog.InitialDirectory = sPath;
				oFileDialog.Title = sTitle;
				// CheckFileExists makes the dialog refuse a typed name that does not exist.
				oFileDialog.CheckFileExists = true;
				oFileDialog.Multiselect = false;
				oFileDialog.ShowReadOnly = false;

				// Cancelling or closing the dialog returns "" rather than throwing. Otherwise only
				// the file name without its folder is returned, so the folder the user picked is
				// not passed back.
				if (oFileDialog.ShowDialog() != DialogResult.OK)
					return "";

				//	Create the file info object for the selected file.
				fFile = new System.IO.FileInfo(oFileDialog.FileName);

				//	Return the file name of the selected file.
				sRet = fFile.Name;
			}
			catch(Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.OpenFile Failed.", e);
			}

			return sRet;

		}

        /// <summary>
        /// This function will return a memory stream object from a file
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static MemoryStream GetMemStreamFromFile(string sFileName)
		{
			byte[] nLoadedFile = null; 
			OpenFileDialog odOpenFileDialog = new OpenFileDialog();  
			FileStream fsFileStream = new FileStream(sFileName, FileMode.Open); 
			BinaryReader brBinaryReader = new BinaryReader(fsFileStream); 
			// The whole file is read in one call, and Convert.ToInt32 throws OverflowException for
			// a file longer than int.MaxValue bytes.
			nLoadedFile = brBinaryReader.ReadBytes(Convert.ToInt32(fsFileStream.Length));      
			fsFileStream.Close();     
			brBinaryReader.Close(); 
			MemoryStream msMemStream = new MemoryStream(); 
			msMemStream.Write(nLoadedFile , 0, nLoadedFile.Length);
			// Position goes back to 0 so the caller reads from the start instead of getting
			// nothing.
			msMemStream.Position = 0;
			return msMemStream;
		}

        /// <summary>
        /// This function will return the contents of a file as a string
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static string GetFile(string sFileName)
		{
			StreamReader sr=null;
			string sFileContents="";

			// StreamReader honours a byte-order mark and otherwise reads UTF-8. Errors here are
			// not wrapped.
			sr=new StreamReader(sFileName);
			sFileContents=sr.ReadToEnd();
			sr.Close();
			return sFileContents;
		}

        /// <summary>
        /// This function will write the contents of a string to a file
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sFileContents"></param>
        /// <returns></returns>
        public static void PutFile(string sFileName, string sFileContents)
		{
			DSBufferDebug.Inst().WriteToDebug(sFileName, true, false, 0, sFileContents);
		}

        /// <summary>
        /// This function will return the contents of a binary file as a string
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static string GetBinaryFile(string sFileName)
		{
			string sFileContents="";
			FileStream fsFileStream = new FileStream(sFileName, FileMode.Open); 
			BinaryReader brBinaryReader = new BinaryReader(fsFileStream);
			// ReadString expects a length-prefixed string as written by
			// BinaryWriter.Write(string), so only files from PutBinaryFile read back correctly. A
			// plain text file gives garbage or an EndOfStreamException.
			sFileContents = brBinaryReader.ReadString();
			brBinaryReader.Close();
			fsFileStream.Close();
			return sFileContents;
		}

        /// <summary>
        /// This function will write the contents of a string to a binary file
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sFileContents"></param>
        /// <returns></returns>
        public static void PutBinaryFile(string sFileName, string sFileContents)
        {
            FileStream fsFileStream = null;
            BinaryWriter brBinaryWriter = null;

            // FileMode.Create replaces any existing file. The string is written with a length
            // prefix so GetBinaryFile can read it back.
            fsFileStream = new FileStream(sFileName, FileMode.Create);
            brBinaryWriter = new BinaryWriter(fsFileStream);
            brBinaryWriter.Write(sFileContents);
            brBinaryWriter.Close();
            fsFileStream.Close();
        }

        /// <summary>
        /// This function will check if a file exists or not
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static bool FileExists(string sFileName)
		{
			bool bRet = File.Exists(sFileName);
			return bRet;
		}

        /// <summary>
        /// This function will return the number of times a string is in another string
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="sSearchFor"></param>
        /// <returns></returns>
        public static int NumberOfInstances(string sSource, string sSearchFor)
        {
            int nNum = 0;
            int nIndex = 0;

            try
            {
                nIndex = sSource.IndexOf(sSearchFor, 0);
                while (nIndex >= 0)
                {
                    nNum++;
                    // Searching again from one past the last hit counts overlapping matches, so
                    // "aaa" holds "aa" twice. An empty search string matches at every position and
                    // then throws once the start passes the end; that comes out as the wrapped
                    // exception.
                    nIndex = sSource.IndexOf(sSearchFor, (nIndex + 1));
                }
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.NumberOfInstances Failed.", e);
            }

            return nNum;
        }

        /// <summary>
        /// This function will determine if a string is a number or not
        /// </summary>
        /// <param name="sSource"></param>
        /// <returns></returns>
        public static bool IsNumericLong (string sSource)
		{
			try
			{
				// Convert.ToInt64(string) returns 0 for null, so null counts as numeric. Parsing
				// follows the current culture.
				Convert.ToInt64(sSource);
				return true;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// This function will determine if a string is a number or not
        /// </summary>
        /// <param name="sSource"></param>
        /// <returns></returns>
        public static bool IsNumericDouble(string sSource)
		{
			try
			{
				// The same applies here: null is accepted, and the current culture decides the
				// decimal separator, so "1,5" and "1.5" can give different results on different
				// machines.
				Convert.ToDouble(sSource);
				return true;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// This function can be used to return a string that is limited to a certain number of characters
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="nNum"></param>
        /// <returns></returns>
        public static string Left(string sSource, int nNum)
		{
			string sRet="";
			try
			{
				// A negative nNum makes Substring throw, surfacing as the wrapped exception. An
				// nNum at or above the length returns the whole string.
				if(sSource.Length<nNum)
					sRet=sSource;
				else
					sRet=sSource.Substring(0, nNum);
			}
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.Left Failed.", e);
            }
			return sRet;
		}

        /// <summary>
        /// This function will "Repeat" a string a certain number of times
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="nNum"></param>
        /// <returns></returns>
        public static string Repeat(string sSource, int nNum)
        {
            string sRet = "";

            try
            {
                sRet = Repeat(sSource, (long)nNum);
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.Repeat Failed.", e);
            }

            return sRet;
        }

        /// <summary>
        /// This function will "Repeat" a string a certain number of times
        /// </summary>
        /// <param name="sSource"></param>
        /// <param name="nNum"></param>
        /// <returns></returns>
        public static string Repeat(string sSource, long nNum)
        {
            string sRet = "";

            try
            {
                // An nNum of zero or less returns "". Repeat("ab", 3) gives "ababab".
                for (int i = 0; i < nNum; i++)
                {
                    sRet += sSource;
                }
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.Repeat Failed.", e);
            }

            return sRet;
        }

        /// <summary>
        /// This function will build an error message strack
        /// </summary>
        /// <param name="oError"></param>
        public static void ShowErrors(System.Exception oError)
		{
            System.Exception eInner = oError.InnerException;
            string sToShow = "";
            long nCounter = 2;

            try
            {
                // The outer message is numbered 1, and inner messages count up from 2. Each inner
                // message is followed by its own stack trace when it has one, and the outer stack
                // trace comes last. An error while building or showing the text is reported in a
                // second message box instead of propagating.
                sToShow = "1.)   " + oError.Message;
                while (eInner != null)
                {
                    sToShow = sToShow + "\n" + nCounter + ".)   " + eInner.Message;
                    if (eInner.StackTrace != null)
                        sToShow = sToShow + "\n" + eInner.StackTrace;

                    nCounter++;
                    eInner = eInner.InnerException;
                }

                //don't forget to show the stack trace
                sToShow = sToShow + "\n" + oError.StackTrace;

                //show it
                MessageBox.Show(sToShow, "Error Stack");
            }
            catch (Exception eLocalError)
            {
                MessageBox.Show("Critical Error In <IxtaLia.DSMisc.ShowErrors>.  " + eLocalError.Message);
            }
		}

        /// <summary>
        /// This function will combos 2 error stacks into one
        /// </summary>
        /// <param name="oError"></param>
        public static System.Exception MergeErrors(System.Exception oErrors1, System.Exception oErrors2)
        {
            System.Exception eRetErrors = null;
            System.Exception eInnerErrors = null;
            System.Collections.ArrayList oList = new System.Collections.ArrayList();

            try
            {
                // The result chain is oErrors1's messages, outermost first, followed by a copy of
                // oErrors2's top message carrying its original inner chain. With oErrors1 = A→B
                // and oErrors2 = C→D, the result is A→B→C'→D. Only the messages of oErrors1
                // survive; their types and stack traces are not carried over. A null oErrors1
                // returns the copy of oErrors2, and both null returns null.
                if (oErrors2 != null) eRetErrors = new System.Exception(oErrors2.Message, oErrors2.InnerException);

                if (oErrors1 != null)
                {
                    eInnerErrors = oErrors1.InnerException;
                    oList.Add(oErrors1.Message);

                    if (eInnerErrors != null)
                    {
                        while (eInnerErrors.InnerException != null)
                        {
                            oList.Add(eInnerErrors.Message);
                            eInnerErrors = eInnerErrors.InnerException;
                        }

                        oList.Add(eInnerErrors.Message);
                    }

                    //now loop thru this in reverse order
                    for (int i = oList.Count - 1; i >= 0; i--)
                    {
                        // Each new exception wraps the one built before it, so the list is walked
                        // backwards to leave the first message outermost.
                        eRetErrors = new System.Exception((string)oList[i], eRetErrors);
                    }
                }
            }
            catch (Exception e)
            {
                // On failure a message box is shown and whatever chain was built is returned,
                // rather than throwing.
                MessageBox.Show("Critical Error In <IxtaLia.DSMisc.MergeErrors>.  " + e.Message);
            }

            return eRetErrors;
        }

        /// <summary>
        /// This function will make sure all previous "\bin\" parts of a path are removed if creating
        /// a path string for a game engine
        /// </summary>
        /// <returns></returns>
        public static string GetDevelopmentAppPath()
        {
            string sCurrentDir = "";
            string[] oArgs = null;

            int nIndex = 0;

            try
            {
                 oArgs = System.Environment.GetCommandLineArgs();
                 // Element 0 of the command line is the program path, and the file name after the
                 // last slash or backslash is cut off.
                 sCurrentDir = oArgs[0];

                 nIndex = sCurrentDir.LastIndexOfAny(new char[] { '\\', '/' });

                 if (nIndex > -1)
                     sCurrentDir = sCurrentDir.Substring(0, nIndex);

                 //when running under the debugger strip off the "\bin\" part of the path
                 if (System.Diagnostics.Debugger.IsAttached)
                 {
                     // Under a debugger, everything from the last "\bin\" on is dropped.
                     // Proj\bin\Debug\Game.exe gives Proj\, while without a debugger it gives
                     // Proj\bin\Debug\. The match is case-sensitive, so "\Bin\" is left in place.
                     nIndex = sCurrentDir.LastIndexOf("\\bin\\");

                     if (nIndex > -1)
                         sCurrentDir = sCurrentDir.Substring(0, nIndex);
                 }

                 // The result always ends in a backslash so callers can append a file name
                 // directly.
                 sCurrentDir += "\\";
            }
            catch (Exception e)
            {
                // On failure the error is shown and the partial path, possibly "", is returned.
                ShowErrors(new System.Exception("IxtaLia.DSMisc.GetDevelopmentAppPath Failed.", e));
            }

            return sCurrentDir;
        }

        /// <summary>
        /// This function will determine of a key from the keyboard input device
        /// is an alpha character or not
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static bool IsAlphaKey(Key oKey)
        {
            bool bReturn = false;

            try
            {
                // Only the 26 letter keys count; digits, numpad keys and punctuation return false.
                if (oKey == Key.A) bReturn = true;
                else if (oKey == Key.B) bReturn = true;
                else if (oKey == Key.C) bReturn = true;
                else if (oKey == Key.D) bReturn = true;
                else if (oKey == Key.E) bReturn = true;
                else if (oKey == Key.F) bReturn = true;
                else if (oKey == Key.G) bReturn = true;
                else if (oKey == Key.H) bReturn = true;
                else if (oKey == Key.I) bReturn = true;
                else if (oKey == Key.J) bReturn = true;
                else if (oKey == Key.K) bReturn = true;
                else if (oKey == Key.L) bReturn = true;
                else if (oKey == Key.M) bReturn = true;
                else if (oKey == Key.N) bReturn = true;
                else if (oKey == Key.O) bReturn = true;
                else if (oKey == Key.P) bReturn = true;
                else if (oKey == Key.Q) bReturn = true;
                else if (oKey == Key.R) bReturn = true;
                else if (oKey == Key.S) bReturn = true;
                else if (oKey == Key.T) bReturn = true;
                else if (oKey == Key.U) bReturn = true;
                else if (oKey == Key.V) bReturn = true;
                else if (oKey == Key.W) bReturn = true;
                else if (oKey == Key.X) bReturn = true;
                else if (oKey == Key.Y) bReturn = true;
                else if (oKey == Key.Z) bReturn = true;
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.KeyToStringModifier Failed.", e);
            }

            return bReturn;
        }

        /// <summary>
        /// This function will determine of a key from the keyboard input device
        /// is a numeric character or not
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static bool IsNumericKey(Key oKey)
        {
            bool bReturn = false;

            try
            {
                // This covers both the top-row and the numpad digits, so a true result alone does
                // not say which row was pressed; IsNumPadNumericKey separates them.
                if (oKey == Key.D0) bReturn = true;
                else if (oKey == Key.D1) bReturn = true;
                else if (oKey == Key.D2) bReturn = true;
                else if (oKey == Key.D3) bReturn = true;
                else if (oKey == Key.D4) bReturn = true;
                else if (oKey == Key.D5) bReturn = true;
                else if (oKey == Key.D6) bReturn = true;
                else if (oKey == Key.D7) bReturn = true;
                else if (oKey == Key.D8) bReturn = true;
                else if (oKey == Key.D9) bReturn = true;
                else if (oKey == Key.NumPad0) bReturn = true;
                else if (oKey == Key.NumPad1) bReturn = true;
                else if (oKey == Key.NumPad2) bReturn = true;
                else if (oKey == Key.NumPad3) bReturn = true;
                else if (oKey == Key.NumPad4) bReturn = true;
                else if (oKey == Key.NumPad5) bReturn = true;
                else if (oKey == Key.NumPad6) bReturn = true;
                else if (oKey == Key.NumPad7) bReturn = true;
                else if (oKey == Key.NumPad8) bReturn = true;
                else if (oKey == Key.NumPad9) bReturn = true;
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.KeyToStringModifier Failed.", e);
            }

            return bReturn;
        }

        /// <summary>
        /// This function will determine of a key from the keyboard input device
        /// is a numpad character or not
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static bool IsNumPadNumericKey(Key oKey)
        {
            bool bReturn = false;

            try
            {
                if (oKey == Key.NumPad0) bReturn = true;
                else if (oKey == Key.NumPad1) bReturn = true;
                else if (oKey == Key.NumPad2) bReturn = true;
                else if (oKey == Key.NumPad3) bReturn = true;
                else if (oKey == Key.NumPad4) bReturn = true;
                else if (oKey == Key.NumPad5) bReturn = true;
                else if (oKey == Key.NumPad6) bReturn = true;
                else if (oKey == Key.NumPad7) bReturn = true;
                else if (oKey == Key.NumPad8) bReturn = true;
                else if (oKey == Key.NumPad9) bReturn = true;
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.IsNumPadNumericKey Failed.", e);
            }

            return bReturn;
        }

        /// <summary>
        /// This function will convert a key value to a string
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static string KeyToChar(Key oKey)
        {
            string sReturn = "";

            try
            {
                // Letters come back uppercase, and both digit rows give the same characters. Tab
                // becomes five spaces, while Return and NumPadEnter both become "\n". Any key not
                // listed, including function and arrow keys, returns "" rather than throwing.
                if (oKey == Key.A) sReturn = "A";
                else if (oKey == Key.B) sReturn = "B";
                else if (oKey == Key.C) sReturn = "C";
                else if (oKey == Key.D) sReturn = "D";
                else if (oKey == Key.E) sReturn = "E";
                else if (oKey == Key.F) sReturn = "F";
                else if (oKey == Key.G) sReturn = "G";
                else if (oKey == Key.H) sReturn = "H";
                else if (oKey == Key.I) sReturn = "I";
                else if (oKey == Key.J) sReturn = "J";
                else if (oKey == Key.K) sReturn = "K";
                else if (oKey == Key.L) sReturn = "L";
                else if (oKey == Key.M) sReturn = "M";
                else if (oKey == Key.N) sReturn = "N";
                else if (oKey == Key.O) sReturn = "O";
                else if (oKey == Key.P) sReturn = "P";
                else if (oKey == Key.Q) sReturn = "Q";
                else if (oKey == Key.R) sReturn = "R";
                else if (oKey == Key.S) sReturn = "S";
                else if (oKey == Key.T) sReturn = "T";
                else if (oKey == Key.U) sReturn = "U";
                else if (oKey == Key.V) sReturn = "V";
                else if (oKey == Key.W) sReturn = "W";
                else if (oKey == Key.X) sReturn = "X";
                else if (oKey == Key.Y) sReturn = "Y";
                else if (oKey == Key.Z) sReturn = "Z";
                else if (oKey == Key.D0) sReturn = "0";
                else if (oKey == Key.D1) sReturn = "1";
                else if (oKey == Key.D2) sReturn = "2";
                else if (oKey == Key.D3) sReturn = "3";
                else if (oKey == Key.D4) sReturn = "4";
                else if (oKey == Key.D5) sReturn = "5";
                else if (oKey == Key.D6) sReturn = "6";
                else if (oKey == Key.D7) sReturn = "7";
                else if (oKey == Key.D8) sReturn = "8";
                else if (oKey == Key.D9) sReturn = "9";
                else if (oKey == Key.NumPad0) sReturn = "0";
                else if (oKey == Key.NumPad3) sReturn = "3";
                else if (oKey == Key.NumPad2) sReturn = "2";
                else if (oKey == Key.NumPad1) sReturn = "1";
                else if (oKey == Key.NumPad6) sReturn = "6";
                else if (oKey == Key.NumPad5) sReturn = "5";
                else if (oKey == Key.NumPad4) sReturn = "4";
                else if (oKey == Key.NumPad9) sReturn = "9";
                else if (oKey == Key.NumPad8) sReturn = "8";
                else if (oKey == Key.NumPad7) sReturn = "7";
                else if (oKey == Key.Period) sReturn = ".";
                else if (oKey == Key.NumPadPlus) sReturn = "+";
                else if (oKey == Key.Add) sReturn = "+";
                else if (oKey == Key.NumPadMinus) sReturn = "-";
                else if (oKey == Key.Minus) sReturn = "-";
                else if (oKey == Key.Subtract) sReturn = "-";
                else if (oKey == Key.NumPadStar) sReturn = "*";
                else if (oKey == Key.Multiply) sReturn = "*";
                else if (oKey == Key.RightBracket) sReturn = "]";
                else if (oKey == Key.LeftBracket) sReturn = "[";
                else if (oKey == Key.Tab) sReturn = "     ";
                else if (oKey == Key.NumPadSlash) sReturn = "/";
                else if (oKey == Key.Decimal) sReturn = ".";
                else if (oKey == Key.NumPadComma) sReturn = ",";
                else if (oKey == Key.NumPadEnter) sReturn = "\n";
                else if (oKey == Key.Return) sReturn = "\n";
                else if (oKey == Key.Underline) sReturn = "_";
                else if (oKey == Key.Colon) sReturn = ":";
                else if (oKey == Key.Space) sReturn = " ";
                else if (oKey == Key.Slash) sReturn = "/";
                else if (oKey == Key.Comma) sReturn = ",";
                else if (oKey == Key.BackSlash) sReturn = "\\";
                else if (oKey == Key.Apostrophe) sReturn = "'";
                else if (oKey == Key.SemiColon) sReturn = ";";
                else if (oKey == Key.Equals) sReturn = "=";
                else if (oKey == Key.Grave) sReturn = "`";
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.KeyToChar Failed.", e);
            }

            return sReturn;
        }

        /// <summary>
        /// This function will convert a key value to a string, it will also take into account capital
        /// letters and punctuation when sent thru
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static string KeyToChar(Key oKey, bool[] oState)
        {
            // oState is indexed by the numeric value of each DirectInput Key. It must be long
            // enough to hold Key.Capital, Key.Numlock, Key.LeftShift and Key.RightShift, and the
            // Capital and Numlock slots are read as the toggle states.
            return KeyToChar(oKey, oState, oState[(int)Key.Capital], oState[(int)Key.Numlock]);
        }

        /// <summary>
        /// This function will convert a key value to a string, it will also take into account capital
        /// letters and punctuation when sent thru
        /// </summary>
        /// <param name="oKey"></param>
        /// <returns></returns>
        public static string KeyToChar(Key oKey, bool[] oState, bool bCapsToggled, bool bNumLockToggled)
        {
            // Letters follow bCaps. Top-row digits become their shifted symbols when bCaps is
            // true, but numpad digits never do. Other characters from KeyToChar(Key) take their
            // shifted forms when bCaps is true. The exception is Key.Decimal, which is checked
            // first so it stays "." while Period turns into ">". NumPadSlash and NumPadMinus share
            // "/" and "-" with the main keys, so they shift the same way.
            string sResult = "";
            bool bCaps = false;

            try
            {
                // bCaps is caps lock XOR shift. Caps off with no shift gives false, caps off with
                // shift gives true, caps on with no shift gives true, and caps on with shift gives
                // false again.
                bCaps = !(bCapsToggled == (oState[(int)Key.LeftShift] || oState[(int)Key.RightShift]));

                //first convert the key to a string
                sResult = KeyToChar(oKey);

                //handle the alpha characters first
                if (IsAlphaKey(oKey))
                {
                    // KeyToChar(Key) always yields uppercase letters, so only the lowercase case
                    // needs a change.
                    if (bCaps == false)
                        sResult = sResult.ToLower();
                }
                //handle the numeric characters (and shifted numeric characters) next
                else if (IsNumericKey(oKey))
                {
                    //normal numbers first
                    if (IsNumPadNumericKey(oKey))
                    {
                        //if num lock is toggled, handle this case
                        if (bNumLockToggled == true)
                        {
                            // With NumLock on, this reassigns the digit KeyToChar(Key) already
                            // gave. With it off, that digit is kept as well, so shift never turns
                            // a numpad digit into a symbol.
                            if (oKey == Key.NumPad0) sResult = "0";
                            else if (oKey == Key.NumPad3) sResult = "3";
                            else if (oKey == Key.NumPad2) sResult = "2";
                            else if (oKey == Key.NumPad1) sResult = "1";
                            else if (oKey == Key.NumPad6) sResult = "6";
                            else if (oKey == Key.NumPad5) sResult = "5";
                            else if (oKey == Key.NumPad4) sResult = "4";
                            else if (oKey == Key.NumPad9) sResult = "9";
                            else if (oKey == Key.NumPad8) sResult = "8";
                            else if (oKey == Key.NumPad7) sResult = "7";
                        }
                    }
                    //then the shift ones
                    else if (bCaps == true)
                    {
                        // Only D0 to D9 reach this point, since numpad digits were taken by the
                        // branch above.
                        if (sResult.CompareTo("0") == 0) sResult = ")";
                        else if (sResult.CompareTo("1") == 0) sResult = "!";
                        else if (sResult.CompareTo("2") == 0) sResult = "@";
                        else if (sResult.CompareTo("3") == 0) sResult = "#";
                        else if (sResult.CompareTo("4") == 0) sResult = "$";
                        else if (sResult.CompareTo("5") == 0) sResult = "%";
                        else if (sResult.CompareTo("6") == 0) sResult = "^";
                        else if (sResult.CompareTo("7") == 0) sResult = "&";
                        else if (sResult.CompareTo("8") == 0) sResult = "*";
                        else if (sResult.CompareTo("9") == 0) sResult = "(";
                    }
                }
                //finally the punctuation
                else if (bCaps == true)
                {
                    //again handle the num pad stuff
                    if (oKey == Key.Decimal) sResult = ".";
                    else if (sResult.CompareTo(".") == 0) sResult = ">";
                    else if (sResult.CompareTo("]") == 0) sResult = "}";
                    else if (sResult.CompareTo("[") == 0) sResult = "{";
                    else if (sResult.CompareTo("/") == 0) sResult = "?";
                    else if (sResult.CompareTo(",") == 0) sResult = "<";
                    else if (sResult.CompareTo("-") == 0) sResult = "_";
                    else if (sResult.CompareTo(";") == 0) sResult = ":";
                    else if (sResult.CompareTo("\\") == 0) sResult = "|";
                    else if (sResult.CompareTo("`") == 0) sResult = "~";
                    else if (sResult.CompareTo("'") == 0) sResult = "\"";
                    else if (sResult.CompareTo("=") == 0) sResult = "+";
                }
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.KeyToChar Failed.", e);
            }

            return sResult;
        }

        /// <summary>
        /// This function is needed to convert the win32 key codes we're getting from windows messages
        /// into the key code that directx can understand
        /// </summary>
        /// <param name="nKeyCode"></param>
        /// <returns></returns>
        public static Key ConvertSysKeyToDXKey(System.Windows.Forms.Keys nKeyPressed)
        {
            // Any unrecognized key comes back as Escape after the message box has been shown. The
            // return value alone therefore cannot tell a real Escape from an unknown key.
            Key nRet = Key.Escape;

            // Keys.Enter and Keys.Return share one value, so this branch takes both and the
            // Keys.Return branch below it is never reached. Every Enter press therefore becomes
            // Key.NumPadEnter, which KeyToChar still turns into "\n". The same holds for
            // CapsLock/Capital, PageUp/Prior and PageDown/Next, where the first of each pair
            // decides. A value carrying modifier flags, such as Keys.A | Keys.Shift, equals none
            // of these and falls through to the message box.
            if (nKeyPressed == Keys.Back) nRet = Key.Back;
            else if (nKeyPressed == Keys.Tab) nRet = Key.Tab;
            else if (nKeyPressed == Keys.Enter) nRet = Key.NumPadEnter;
            else if (nKeyPressed == Keys.Return) nRet = Key.Return;
            else if (nKeyPressed == Keys.ShiftKey) nRet = Key.LeftShift;
            else if (nKeyPressed == Keys.ControlKey) nRet = Key.LeftControl;
            else if (nKeyPressed == Keys.Menu) nRet = Key.LeftAlt;
            else if (nKeyPressed == Keys.Pause) nRet = Key.Pause;
            else if (nKeyPressed == Keys.CapsLock) nRet = Key.Capital;
            else if (nKeyPressed == Keys.Capital) nRet = Key.Capital;
            else if (nKeyPressed == Keys.KanaMode) nRet = Key.Kana;
            else if (nKeyPressed == Keys.HanjaMode) nRet = Key.Kanji;
            else if (nKeyPressed == Keys.Escape) nRet = Key.Escape;
            else if (nKeyPressed == Keys.Space) nRet = Key.Space;
            else if (nKeyPressed == Keys.PageUp) nRet = Key.PageUp;
            else if (nKeyPressed == Keys.Prior) nRet = Key.PageUp;
            else if (nKeyPressed == Keys.Next) nRet = Key.PageDown;
            else if (nKeyPressed == Keys.PageDown) nRet = Key.PageDown;
            else if (nKeyPressed == Keys.End) nRet = Key.End;
            else if (nKeyPressed == Keys.Home) nRet = Key.Home;
            else if (nKeyPressed == Keys.Left) nRet = Key.LeftArrow;
            else if (nKeyPressed == Keys.Up) nRet = Key.UpArrow;
            else if (nKeyPressed == Keys.Right) nRet = Key.RightArrow;
            else if (nKeyPressed == Keys.Down) nRet = Key.DownArrow;
            else if (nKeyPressed == Keys.Select) nRet = Key.MediaSelect;
            else if (nKeyPressed == Keys.Insert) nRet = Key.Insert;
            else if (nKeyPressed == Keys.Delete) nRet = Key.Delete;
            else if (nKeyPressed == Keys.D0) nRet = Key.D0;
            else if (nKeyPressed == Keys.D1) nRet = Key.D1;
            else if (nKeyPressed == Keys.D2) nRet = Key.D2;
            else if (nKeyPressed == Keys.D3) nRet = Key.D3;
            else if (nKeyPressed == Keys.D4) nRet = Key.D4;
            else if (nKeyPressed == Keys.D5) nRet = Key.D5;
            else if (nKeyPressed == Keys.D6) nRet = Key.D6;
            else if (nKeyPressed == Keys.D7) nRet = Key.D7;
            else if (nKeyPressed == Keys.D8) nRet = Key.D8;
            else if (nKeyPressed == Keys.D9) nRet = Key.D9;
            else if (nKeyPressed == Keys.A) nRet = Key.A;
            else if (nKeyPressed == Keys.B) nRet = Key.B;
            else if (nKeyPressed == Keys.C) nRet = Key.C;
            else if (nKeyPressed == Keys.D) nRet = Key.D;
            else if (nKeyPressed == Keys.E) nRet = Key.E;
            else if (nKeyPressed == Keys.F) nRet = Key.F;
            else if (nKeyPressed == Keys.G) nRet = Key.G;
            else if (nKeyPressed == Keys.H) nRet = Key.H;
            else if (nKeyPressed == Keys.I) nRet = Key.I;
            else if (nKeyPressed == Keys.J) nRet = Key.J;
            else if (nKeyPressed == Keys.K) nRet = Key.K;
            else if (nKeyPressed == Keys.L) nRet = Key.L;
            else if (nKeyPressed == Keys.M) nRet = Key.M;
            else if (nKeyPressed == Keys.N) nRet = Key.N;
            else if (nKeyPressed == Keys.O) nRet = Key.O;
            else if (nKeyPressed == Keys.P) nRet = Key.P;
            else if (nKeyPressed == Keys.Q) nRet = Key.Q;
            else if (nKeyPressed == Keys.R) nRet = Key.R;
            else if (nKeyPressed == Keys.S) nRet = Key.S;
            else if (nKeyPressed == Keys.T) nRet = Key.T;
            else if (nKeyPressed == Keys.U) nRet = Key.U;
            else if (nKeyPressed == Keys.V) nRet = Key.V;
            else if (nKeyPressed == Keys.W) nRet = Key.W;
            else if (nKeyPressed == Keys.X) nRet = Key.X;
            else if (nKeyPressed == Keys.Y) nRet = Key.Y;
            else if (nKeyPressed == Keys.Z) nRet = Key.Z;
            else if (nKeyPressed == Keys.Apps) nRet = Key.Apps;
            else if (nKeyPressed == Keys.Sleep) nRet = Key.Sleep;
            else if (nKeyPressed == Keys.NumPad0) nRet = Key.NumPad0;
            else if (nKeyPressed == Keys.NumPad1) nRet = Key.NumPad1;
            else if (nKeyPressed == Keys.NumPad2) nRet = Key.NumPad2;
            else if (nKeyPressed == Keys.NumPad3) nRet = Key.NumPad3;
            else if (nKeyPressed == Keys.NumPad4) nRet = Key.NumPad4;
            else if (nKeyPressed == Keys.NumPad5) nRet = Key.NumPad5;
            else if (nKeyPressed == Keys.NumPad6) nRet = Key.NumPad6;
            else if (nKeyPressed == Keys.NumPad7) nRet = Key.NumPad7;
            else if (nKeyPressed == Keys.NumPad8) nRet = Key.NumPad8;
            else if (nKeyPressed == Keys.NumPad9) nRet = Key.NumPad9;
            else if (nKeyPressed == Keys.Multiply) nRet = Key.NumPadStar;
            else if (nKeyPressed == Keys.Add) nRet = Key.NumPadPlus;
            else if (nKeyPressed == Keys.Subtract) nRet = Key.NumPadMinus;
            else if (nKeyPressed == Keys.Decimal) nRet = Key.Decimal;
            else if (nKeyPressed == Keys.Divide) nRet = Key.NumPadSlash;
            else if (nKeyPressed == Keys.F1) nRet = Key.F1;
            else if (nKeyPressed == Keys.F2) nRet = Key.F2;
            else if (nKeyPressed == Keys.F3) nRet = Key.F3;
            else if (nKeyPressed == Keys.F4) nRet = Key.F4;
            else if (nKeyPressed == Keys.F5) nRet = Key.F5;
            else if (nKeyPressed == Keys.F6) nRet = Key.F6;
            else if (nKeyPressed == Keys.F7) nRet = Key.F7;
            else if (nKeyPressed == Keys.F8) nRet = Key.F8;
            else if (nKeyPressed == Keys.F9) nRet = Key.F9;
            else if (nKeyPressed == Keys.F10) nRet = Key.F10;
            else if (nKeyPressed == Keys.F11) nRet = Key.F11;
            else if (nKeyPressed == Keys.F12) nRet = Key.F12;
            else if (nKeyPressed == Keys.F13) nRet = Key.F13;
            else if (nKeyPressed == Keys.F14) nRet = Key.F14;
            else if (nKeyPressed == Keys.F15) nRet = Key.F15;
            else if (nKeyPressed == Keys.NumLock) nRet = Key.Numlock;
            else if (nKeyPressed == Keys.Scroll) nRet = Key.Scroll;
            else if (nKeyPressed == Keys.BrowserBack) nRet = Key.WebBack;
            else if (nKeyPressed == Keys.BrowserForward) nRet = Key.WebForward;
            else if (nKeyPressed == Keys.BrowserRefresh) nRet = Key.WebRefresh;
            else if (nKeyPressed == Keys.BrowserStop) nRet = Key.WebStop;
            else if (nKeyPressed == Keys.BrowserSearch) nRet = Key.WebSearch;
            else if (nKeyPressed == Keys.BrowserFavorites) nRet = Key.WebFavorites;
            else if (nKeyPressed == Keys.BrowserHome) nRet = Key.WebHome;
            else if (nKeyPressed == Keys.VolumeMute) nRet = Key.Mute;
            else if (nKeyPressed == Keys.VolumeDown) nRet = Key.VolumeDown;
            else if (nKeyPressed == Keys.VolumeUp) nRet = Key.VolumeUp;
            else if (nKeyPressed == Keys.MediaNextTrack) nRet = Key.NextTrack;
            else if (nKeyPressed == Keys.MediaPreviousTrack) nRet = Key.PrevTrack;
            else if (nKeyPressed == Keys.MediaStop) nRet = Key.MediaStop;
            else if (nKeyPressed == Keys.MediaPlayPause) nRet = Key.Pause;
            else if (nKeyPressed == Keys.LaunchMail) nRet = Key.Mail;
            else if (nKeyPressed == Keys.OemBackslash) nRet = Key.OEM102;
            else if (nKeyPressed == Keys.Alt) nRet = Key.LeftAlt;
            else if (nKeyPressed == Keys.OemPeriod) nRet = Key.Period;
            else if (nKeyPressed == Keys.Oemcomma) nRet = Key.Comma;
            else if (nKeyPressed == Keys.OemMinus) nRet = Key.Minus;
            else if (nKeyPressed == Keys.Oemplus) nRet = Key.Equals;
            else if (nKeyPressed == Keys.OemQuestion) nRet = Key.Slash;
            else if (nKeyPressed == Keys.OemSemicolon) nRet = Key.SemiColon;
            else if (nKeyPressed == Keys.OemQuotes) nRet = Key.Apostrophe;
            else if (nKeyPressed == Keys.OemOpenBrackets) nRet = Key.LeftBracket;
            else if (nKeyPressed == Keys.OemCloseBrackets) nRet = Key.RightBracket;
            else if (nKeyPressed == Keys.OemPipe) nRet = Key.BackSlash;
            else if (nKeyPressed == Keys.Oemtilde) nRet = Key.Grave;
            else
                MessageBox.Show("Unable to recognize key <" + nKeyPressed + ">.");

            return nRet;
        }

        /// <summary>
        /// This function will return the high word from a value
        /// </summary>
        /// <param name="?"></param>
        private static int High(int nValue)
		{
			if (nValue <= 0)
				return ((nValue >> 16) & 1);
			else
				return ((nValue) >> 16); 
		}

        /// <summary>
        /// This function will return the low from a value
        /// </summary>
        /// <param name="?"></param>
        private static int Low(int nValue)
		{
			// Keeps the lower 16 bits, so 0x12345678 gives 0x5678.
			return (nValue & 0xFFFF);
		}

        /// <summary>
        /// This function will serialize an object into a string
        /// </summary>
        /// <param name="oObjectToSerialize"></param>
        /// <returns></returns>
        public static string Serialize (object oObjectToSerialize)
		{
			string sSerializedData = "";
			//serialization Objects
			BinaryFormatter oBinaryFormatter = null;
			MemoryStream oInfo = null;
			byte[] sOutBytes = null;

			try
			{
				// Null serializes to "" and DeSerialize("") returns null, so null round-trips.
				if(oObjectToSerialize==null)
					sSerializedData="";
				else
				{
					//init...
					oInfo = new MemoryStream();
					// Every object in the graph must be marked [Serializable], or BinaryFormatter
					// throws and the wrapped exception is raised. Base64 keeps the bytes text-safe
					// at 4 characters per 3 bytes, so 10 bytes become 16 characters.
					oBinaryFormatter = new BinaryFormatter();
					
					//serialize the data into an array of bytes
					oBinaryFormatter.Serialize(oInfo,oObjectToSerialize);

					//write them into a string
					sOutBytes = oInfo.ToArray();

					//convert the string so it can be transmitted
					sSerializedData = System.Convert.ToBase64String(sOutBytes);
					
					//free it...
					oInfo.Close();

				}
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Serialize Failed.", e);
			}
			return sSerializedData;
		}

        /// <summary>
        /// This function will deserialize a string back into its object form.
        /// </summary>
        /// <param name="sSerializedObject"></param>
        /// <returns></returns>
        public static object DeSerialize(string sSerializedObject)
		{
			//serialization objects
			BinaryFormatter oBinaryFormatter = null;
			MemoryStream oInfo = null;
			object oRet=null;
			byte[] sOutBytes=null;

			// A null string throws inside and comes out as the wrapped exception; "" returns null.
			try
			{
				//don't bother if they payload comes in as an empty string
				if(sSerializedObject.Length>0)
				{
					//init...
					oInfo = new MemoryStream();
					oBinaryFormatter = new BinaryFormatter();
					
					//convert the string
					sOutBytes = System.Convert.FromBase64String(sSerializedObject);

					oInfo.Write(sOutBytes,0, sOutBytes.Length);
					
					// Write leaves the stream positioned at its end; without rewinding,
					// Deserialize would find no data.
					oInfo.Position = 0;

					// Cast to expected class type 
					oRet = oBinaryFormatter.Deserialize(oInfo);

					//Close file stream 
					oInfo.Close();
				}
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.DeSerialize Failed.", e);
			}

			return oRet;
		}

        /// <summary>
        /// This function will serialize an object and write it to a file
        /// </summary>
        /// <param name="oObjectToSerialize"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static void Serialize (object oObjectToSerialize, string sFileName)
		{
			//serialization Objects
			BinaryFormatter oBinaryFormatter = null;
			FileStream fsFileStream = null;

			// FileMode.Create truncates an existing file before anything is written.
			try
			{
				//init...
				fsFileStream = new FileStream(sFileName, FileMode.Create, FileAccess.Write, FileShare.Write);
				oBinaryFormatter = new BinaryFormatter();
					
				//serialize the data into an array of bytes
				oBinaryFormatter.Serialize(fsFileStream,oObjectToSerialize);

				//free it...
				fsFileStream.Close();
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Serialize Failed.", e);
			}

		}

        /// <summary>
        /// This function will take a file with serialized data in it and deserialize it into
        /// its object form
        /// </summary>
        /// <param name="sSerializedObject"></param>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static object DeSerialize(string sSerializedObject, string sFileName)
		{
			//serialization objects
			BinaryFormatter oBinaryFormatter = null;
			FileStream fsFileStream=null;
			object oRet=null;

			try
			{
				//init...
				fsFileStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
				oBinaryFormatter = new BinaryFormatter();
					
				// Cast to expected class type 
				oRet = oBinaryFormatter.Deserialize(fsFileStream);

				//Close file stream 
				fsFileStream.Close();
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.DeSerialize Failed.", e);
			}

			return oRet;
		}

        /// <summary>
        /// This function will convert a string to its hex values.
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string StrToHex(string sInput)
		{
			string sReturn="";
			byte n;
			char oBuff;
			string sBuff;

			
			try
			{
				for(int i=0; i<sInput.Length; i++)
				{
					// Each character becomes two uppercase hex digits, so "Hi" gives "4869".
					// Convert.ToByte throws for characters above 255, which surfaces as the
					// wrapped exception.
					oBuff=System.Convert.ToChar(sInput.Substring(i,1));
					n=System.Convert.ToByte(oBuff);
					sBuff=n.ToString("X");
					// Single-digit values are padded ("\n" gives "0A") so HexToStr can read fixed
					// pairs.
					if(sBuff.Length==1)
						sBuff="0"+sBuff;
						
					sReturn+=sBuff;
				}
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.StrToHex Failed.", e);
			}

			return sReturn;
		}

        /// <summary>
        /// This function will convert a hex string into a string
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        public static string HexToStr(string sInput)
		{
			string sReturn="";
			byte n;
			char oBuff;
			string sBuff="";

			try
			{
				// Digits are read two at a time, upper or lower case, so "4869" gives "Hi". An
				// odd-length input makes the last Substring throw, which comes out as the wrapped
				// exception.
				for(int i=0; i<sInput.Length; i+=2)
				{
					sBuff=sInput.Substring(i,2);
					n=System.Convert.ToByte(sBuff,16);
					oBuff=System.Convert.ToChar(n);
					sReturn+=oBuff.ToString();
				}
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.HexToStr Failed.", e);
			}

			return sReturn;
		}

        /// <summary>
        /// This function will convert a string into a byte array
        /// </summary>
        /// <param name="sStringToConvert"></param>
        /// <returns></returns>
        public static byte[] ConvertStringToByteArray (string sStringToConvert) 
		{ 
			char[] array=sStringToConvert.ToCharArray();
			int[] temp = new int[sStringToConvert.Length];
			array.CopyTo(temp, 0); 
			byte[] ret = new byte[sStringToConvert.Length];
			for(int i = 0; i < ret.Length;i++)
			{
				ret[i] = (byte)temp[i];
			}
			return ret;
		}

        /// <summary>
        /// This function will convert a string into a BitArray
        /// </summary>
        /// <param name="sStringToConvert"></param>
        /// <returns></returns>
        public static BitArray ConvertStringToBitArray(string sStringToConvert)
        {
            byte[] bAscii = ConvertStringToByteArray(sStringToConvert);
            // BitArray stores each byte least significant bit first, so "A" (0x41) sets indices 0
            // and 6.
            BitArray ret = new BitArray(bAscii);

            return ret;
        }

        /// <summary>
        /// This function will convert a BinaryArray int a string
        /// </summary>
        /// <param name="bAscii"></param>
        /// <returns></returns>
        public static string ConvertBitArrayToString(BitArray oValues)
		{
			// Each group of 8 bits becomes one byte, least significant bit first, matching
			// ConvertStringToBitArray.
			byte[] bAscii=new byte[oValues.Length/8];
			oValues.CopyTo(bAscii, 0);
			char[] cAscii=new char[bAscii.Length];
			// Each byte widens to a char from 0 to 255, reversing ConvertStringToByteArray for
			// characters below 256.
			bAscii.CopyTo(cAscii, 0); 
			string a=new string(cAscii);
			return a;
		}

        /// <summary>
        /// This function will convert an integer value into a binary array
        /// </summary>
        /// <param name="oBitArray"></param>
        public static void ConvertIntToBitArray(BitArray oSerialized, int nStartPos, long nNumBytesToUse, long nValue)
		{
            long lwValue = nValue;
            for (int i = 0; i < nNumBytesToUse; i++)
            {
                // The count is a number of bits, written most significant first starting at
                // nStartPos. nValue 5 with a count of 4 at start 0 stores F,T,F,T. Higher bits of
                // nValue are discarded, and a negative value writes the low bits of its two's
                // complement. This is the opposite order to BitArray's byte constructor.
                oSerialized[(int)nNumBytesToUse - i - 1 + nStartPos] = ((lwValue & 1) == 1);
                lwValue >>= 1;
            }
		}

        /// <summary>
        /// This function will convert an integer value into a binary array
        /// </summary>
        /// <param name="oBitArray"></param>
        public static long ConvertBitArrayToInt(BitArray oSerialized, int nStartPos, long nNumBytesToUse)
        {
            long lwRet = 0;
            long lwTmp = 0;

            // This reads the layout ConvertIntToBitArray writes: index nStartPos carries the
            // highest weight, 2^(count-1). F,T,F,T with a count of 4 gives 5. Indices past the end
            // read as 0, so F,T,F with a count of 4 gives 4.
            for (int i = (int)nNumBytesToUse; i > 0; i--)
            {
                lwTmp = 0;

                //check if we've gone past the end of the byte array
                if ((i + nStartPos - 1) >= oSerialized.Length)
                    lwTmp = 0;
                else if (oSerialized[(i) + (nStartPos - 1)] == true)
                    lwTmp = 1;

                lwTmp <<= (int)(nNumBytesToUse - i);
                lwRet += lwTmp;
            }

            return lwRet;
        }

        /// <summary>
        /// This function will determine the number of bits a value will use
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int GetNumberOfBitsUsedIn (int nValue)
		{
            return DSMisc.GetNumberOfBitsUsedIn((long)nValue);
		}

        /// <summary>
        /// This function will determine the number of bits a value will use
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int GetNumberOfBitsUsedIn (long nValue)
		{
			long lwTmp=nValue;
			int nRet=0;

			// Zero and negative values give 0; 5 gives 3, 8 gives 4 and 255 gives 8.
			while(lwTmp>0)
			{
				lwTmp>>=1;
				nRet++;
			}

			return nRet;			
		}

        /// <summary>
        /// This function will return the minimum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static double Min (double dVal1, double dVal2)
		{
			double dRet = 0;

			try
			{
				// Ties return the second argument. With NaN, Min(NaN, 1) gives 1 and Min(1, NaN)
				// gives NaN, since every comparison with NaN is false.
				if(dVal1<dVal2)
					dRet=dVal1;
				else
					dRet=dVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Min Failed.", e);
			}
			return dRet;			
		}

        /// <summary>
        /// This function will return the minimum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static long Min (long nVal1, long nVal2)
		{
			long nRet = 0;

			try
			{
				if(nVal1<nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Min Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will return the minimum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int Min(int nVal1, int nVal2)
		{
			int nRet = 0;

			try
			{
				if(nVal1<nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Min Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will return the minimum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static float Min(float nVal1, float nVal2)
		{
			float nRet = 0;

			try
			{
				if(nVal1<nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Min Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will return the Maximum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static double Max (double dVal1, double dVal2)
		{
			double dRet = 0;

			try
			{
				// Ties return the second argument, and NaN behaves as in Min: Max(NaN, 1) gives 1
				// and Max(1, NaN) gives NaN.
				if(dVal1>dVal2)
					dRet=dVal1;
				else
					dRet=dVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Max Failed.", e);
			}
			return dRet;			
		}

        /// <summary>
        /// This function will return the Maximum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static long Max (long nVal1, long nVal2)
		{
			long nRet = 0;

			try
			{
				if(nVal1>nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Max Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will return the Maximum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int Max(int nVal1, int nVal2)
		{
			int nRet = 0;

			try
			{
				if(nVal1>nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Max Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will return the Maximum value from 2 values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static float Max(float nVal1, float nVal2)
		{
			float nRet = 0;

			try
			{
				if(nVal1>nVal2)
					nRet=nVal1;
				else
					nRet=nVal2;
			}
			catch (Exception e)
			{
				throw new Exception("IxtaLia.DSMisc.Max Failed.", e);
			}
			return nRet;			
		}

        /// <summary>
        /// This function will guarantee that a value is between two values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static long Between (long nMinVal, long nNewVal, long nMaxVal)
		{
			long nRetVal = nNewVal;
			// Max is applied before Min, so Between(0, 15, 10) gives 10. If nMinVal exceeds
			// nMaxVal the result is always nMaxVal; for example, Between(10, 5, 0) gives 0.
			nRetVal=Max(nRetVal, nMinVal);
			nRetVal=Min(nRetVal, nMaxVal);
			return nRetVal;
		}

        /// <summary>
        /// This function will guarantee that a value is between two values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static int Between(int nMinVal, int nNewVal, int nMaxVal)
		{
			int nRetVal = nNewVal;
			nRetVal=Max(nRetVal, nMinVal);
			nRetVal=Min(nRetVal, nMaxVal);
			return nRetVal;
		}

        /// <summary>
        /// This function will guarantee that a value is between two values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static float Between(float nMinVal, float nNewVal, float nMaxVal)
		{
			float nRetVal = nNewVal;
			nRetVal=Max(nRetVal, nMinVal);
			nRetVal=Min(nRetVal, nMaxVal);
			return nRetVal;
		}

        /// <summary>
        /// This function will guarantee that a value is between two values
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static double Between(double nMinVal, double nNewVal, double nMaxVal)
		{
			double nRetVal = nNewVal;
			nRetVal=Max(nRetVal, nMinVal);
			nRetVal=Min(nRetVal, nMaxVal);
			return nRetVal;
		}

        /// <summary>
        /// This function will determine if a string is a number or not
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static bool IsNumber(string strNumber)
		{
			// Only digits, "." and "-" are allowed, and two dots or two minus signs anywhere
			// reject the string. "-1.5", ".5" and "-.5" pass; "5.", "1-2" and "" fail; a lone "-"
			// passes the integer pattern. A null argument makes Regex.IsMatch throw.
			Regex objNotWholePattern = new Regex("[^0-9.-]");
			Regex objTwoDotPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
			Regex objTwoMinusPattern = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
			String strValidRealPattern = "^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
			String strValidIntegerPattern = "^([-]|[0-9])[0-9]*$";
			Regex objNumberPattern = new Regex("(" + strValidRealPattern +")|(" + strValidIntegerPattern + ")");

			return !objNotWholePattern.IsMatch(strNumber) && 
				!objTwoDotPattern.IsMatch(strNumber) && 
				!objTwoMinusPattern.IsMatch(strNumber) && 
				objNumberPattern.IsMatch(strNumber);
		}

        /// <summary>
        /// This function will determine if a string is alpha or not
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static bool IsAlpha(string strToCheck) 
		{
			// Only ASCII letters are allowed. The check looks for any other character, so ""
			// returns true and "é" returns false. Null throws.
			Regex objAlphaPattern = new Regex("[^a-zA-Z]");
			return !objAlphaPattern.IsMatch(strToCheck);
		}

        /// <summary>
        /// This function will determine if a string is alpha numeric or not
        /// </summary>
        /// <param name="?"></param>
        /// <returns></returns>
        public static bool IsAlphaNumeric(string strToCheck) 
		{
			// The same rule with ASCII digits also allowed.
			Regex objAlphaPattern = new Regex("[^a-zA-Z0-9]");
			return !objAlphaPattern.IsMatch(strToCheck);
		}

        /// <summary>
        /// This function will determine the linear distance between 2 points with double
        /// </summary>
        /// <param name="nX1"></param>
        /// <param name="nY1"></param>
        /// <param name="nX2"></param>
        /// <param name="nY2"></param>
        /// <returns></returns>
        public static double Distance(double nX1, double nY1, double nX2, double nY2)
        {
            // From (0, 0) to (3, 4) gives 5.
            double nRet = Math.Sqrt(((nX1 - nX2) * (nX1 - nX2)) + ((nY1 - nY2) * (nY1 - nY2)));
            return nRet;
        }
        /// <summary>
        /// This function will determine the linear distance between 2 points with long
        /// </summary>
        /// <param name="nX1"></param>
        /// <param name="nY1"></param>
        /// <param name="nX2"></param>
        /// <param name="nY2"></param>
        /// <returns></returns>
        public static double Distance(long nX1, long nY1, long nX2, long nY2)
        {
            // Squares are computed in long before Math.Sqrt, so differences above about 3.03
            // billion wrap.
            double nRet = Math.Sqrt(((nX1 - nX2) * (nX1 - nX2)) + ((nY1 - nY2) * (nY1 - nY2)));
            return nRet;
        }
        /// <summary>
        /// This function will determine the linear distance between 2 points with int
        /// </summary>
        /// <param name="nX1"></param>
        /// <param name="nY1"></param>
        /// <param name="nX2"></param>
        /// <param name="nY2"></param>
        /// <returns></returns>
        public static double Distance(int nX1, int nY1, int nX2, int nY2)
        {
            // Squares are computed in int, so a coordinate difference above 46,340 wraps before
            // reaching Math.Sqrt. From (0, 0) to (3, 4) gives 5.
            double nRet = Math.Sqrt(((nX1 - nX2) * (nX1 - nX2)) + ((nY1 - nY2) * (nY1 - nY2)));
            return nRet;
        }

        /// <summary>
        /// this function is used when identifying class instances on the fly
        /// it might sound confusing but remember this, GameLevel might not be just 
        /// a type of game, it might be a type of GameHeader, so this function will
        /// identify the lowest baseType the class is
        /// </summary>
        /// <param name="oType"></param>
        /// <returns></returns>
        public static Type BottomMostBaseType(Type oType)
        {
            Type oTest = oType;

            // This stops at the type just below System.Object. A class derived straight from
            // Object returns itself, and int returns System.ValueType. Object itself or an
            // interface, whose BaseType is null, returns the argument unchanged.
            while (oTest.BaseType != null && oTest.BaseType.FullName != "System.Object")
                oTest = oTest.BaseType;

            return oTest;
        }

        /// <summary>
        /// This function will return your ip.  If you use the default constructor
        /// sDebugFileName will be set to the Development path and you will have a
        /// log file to look thru, if you specify a file name or not set bDebugMode
        /// to false the log wont be created
        /// </summary>
        /// <returns></returns>
        public static string GetMyIP()
        {
            return GetMyIP(false, "");
        }

        /// <summary>
        /// This function will return your ip.  If you use the default constructor
        /// sDebugFileName will be set to the Development path and you will have a
        /// log file to look thru, if you specify a file name or not set bDebugMode
        /// to false the log wont be created
        /// </summary>
        /// <param name="bDebugMode"></param>
        /// <param name="sDebugFileName"></param>
        /// <returns></returns>
        public static string GetMyIP(bool bDebugMode, string sDebugFileName)
        {
            string sLogFileName = sDebugFileName;

            //you must always print to the debug, but will always save a log file
            //if it has been turned on and an file has not been assigned
            string sRetIP = "";
            string sIP = "";

            //First check debug mode and if its on and a debug name has not been
            //assigned, then we'll need one
            if (bDebugMode && sLogFileName.Length == 0)
                sLogFileName = DSMisc.GetDevelopmentAppPath() + @"GetMyIP_" + DateTime.Now.ToString("yyyyMMdd_hhmm") + @".log";

            // The generated log name uses hh, a 12-hour clock, so runs at the same clock time in
            // the morning and evening share one file. Every step is logged through
            // WriteSafetlyToDebug, so a logging failure cannot stop the lookup.
            WriteSafetlyToDebug(sLogFileName, bDebugMode, "Starting GetMyIP");

            //first step is to see if we're on an internal network (getting something
            //like a 192.168.1.x is an internal number and its not what we're using for
            //web access.
            sIP = GetMyInternalIP();
            // IsIPInternal throws when the value is not four dot-separated parts, such as an IPv6
            // address or the "" GetMyInternalIP returns when there are no addresses. That
            // exception leaves GetMyIP.
            WriteSafetlyToDebug(sLogFileName, bDebugMode, " - Internal IP = " + sIP);

            //check if this ip is an internal ip
            if (IsIPInternal(sIP))
            {
                WriteSafetlyToDebug(sLogFileName, bDebugMode, " - IP is internal");
                //if it is, then hit a few sites that will return the header information we
                //need and parse it up to get our external IP
                WriteSafetlyToDebug(sLogFileName, bDebugMode, " - Pinging http://www.whatismyip.com/");
                // Three public pages are tried in turn. Each ParseURL call returns "" on a network
                // error or when its markers are missing, which moves on to the next page.
                sRetIP = ParseURL("http://www.whatismyip.com/", "<TITLE>WhatIsMyIP.com - ", "</TITLE>");
                WriteSafetlyToDebug(sLogFileName, bDebugMode, "   - IP = " + sRetIP);

                //if we didn't get an answer then ping another site
                if (sRetIP.Length == 0)
                {
                    WriteSafetlyToDebug(sLogFileName, bDebugMode, " - Pinging http://checkip.dyndns.org/");
                    sRetIP = ParseURL("http://checkip.dyndns.org/", "<body>Current IP Address: ", "</body>");
                    WriteSafetlyToDebug(sLogFileName, bDebugMode, "   - IP = " + sRetIP);
                }

                //if we didn't get an answer then ping another site
                if (sRetIP.Length == 0)
                {
                    WriteSafetlyToDebug(sLogFileName, bDebugMode, " - Pinging http://www.ipchicken.com/");
                    sRetIP = ParseURL("http://www.ipchicken.com/", "Address: \n", "</font>");
                    WriteSafetlyToDebug(sLogFileName, bDebugMode, "   - IP = " + sRetIP);
                }

                //if we didn't get an answer then finally just assume that we're not using a router or are
                //on a local network and we'll use the internal ip
                if (sRetIP.Length == 0)
                {
                    WriteSafetlyToDebug(sLogFileName, bDebugMode, " - Failed to find external IP, use internal");
                    // When none of the pages answers, the internal address is returned instead.
                    sRetIP = sIP;
                }
            }
            else
            {
                //otherwise we already have an external address
                WriteSafetlyToDebug(sLogFileName, bDebugMode, " - IP is external");
                sRetIP = sIP;
            }

            WriteSafetlyToDebug(sLogFileName, bDebugMode, " - IP Found: " + sRetIP);

            return sRetIP;
        }

        /// <summary>
        /// Every exception from the logger is caught and reported only through the return value,
        /// which GetMyIP does not read.
        /// </summary>
        private static bool WriteSafetlyToDebug(string sFileName, bool bDebugMode, string sMessage)
        {
            try
            {
                DSBufferDebug.Inst().WriteToDebug(sFileName, bDebugMode, sMessage);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This method will perform a ping of a web site and check the header information to
        /// find our external IP
        /// </summary>
        /// <param name="sURL"></param>
        /// <returns></returns>
        private static string ParseURL(string sURL, string sPrefix, string sTerminator)
        {
            WebClient oClient = new WebClient();
            string sResponse = "";
            string sRetIP = "";
            int nPos = 0;
            int nPosEnd = 0;
            byte[] Htmlpage;
            UTF8Encoding oUTF = new UTF8Encoding();

            try
            {
                // Only WebException is caught; any other failure of the download propagates.
                Htmlpage = oClient.DownloadData(sURL);
            }
            catch (WebException)
            {
                return "";
            }
            // The page is decoded as UTF-8 whatever its declared charset.
            sResponse = oUTF.GetString(Htmlpage);

            //parse the html peice up to grab the ip, we only need
            //a small peice of the html to find out what the IP is
            nPos = sResponse.IndexOf(sPrefix, 0);
            // Matching is case-sensitive. The result is the text between the first prefix and the
            // first terminator after it, trimmed, or "" when either is missing.
            if (nPos != -1)
            {
                nPos += sPrefix.Length;
                nPosEnd = sResponse.IndexOf(sTerminator, nPos);
                if (nPosEnd != -1)
                    sRetIP = sResponse.Substring(nPos, nPosEnd - nPos);
            }

            return sRetIP.Trim();
        }

        /// <summary>
        /// this function will return your internal ip, if this returns an actual ip then
        /// that means that you are using a network router or server
        /// </summary>
        /// <returns></returns>
        public static string GetMyInternalIP()
        {
            string strHostName = "";
            strHostName = Dns.GetHostName();
            // Dns failures throw SocketException to the caller.
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
            IPAddress[] addr = ipEntry.AddressList;

            foreach (IPAddress oAddr in addr)
            {
                // The first IPv4 address wins, otherwise the first address of any family; "" comes
                // back only when the host has no addresses.
                if (oAddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    return oAddr.ToString();
            }

            if (addr.Length > 0)
                return addr[0].ToString();
            else
                return "";
        }

        /// <summary>
        /// this function will determine if an ip is internal or not. Some labs or isp's
        /// might now be resoved and thus, remain internal, you'll have to take a look
        /// at these if you get stuff that just doest make sense, you can check the log
        /// file to get a lead on this as well
        /// </summary>
        /// <param name="sIP"></param>
        /// <returns></returns>
        public static bool IsIPInternal(string sIP)
        {
            string[] sIPParts = null;
            bool bRet = true;

            // Split turns "" into one piece, and only exactly four pieces are accepted; anything
            // else throws.
            sIPParts = DSMisc.Split(sIP, ".");

            //this of course checks only IP4
            if (sIPParts.Length == 4)
            {
                // Only the first one or two parts are compared, after trimming, so "10.*",
                // "172.16.*" and "192.168.*" count as internal. The other parts are not checked,
                // so "10.a.b.c" also counts as internal.
                if ((sIPParts[0].Trim() == "10") ||
                    ((sIPParts[0].Trim()) == "172" && (sIPParts[1].Trim()) == "16") ||
                    ((sIPParts[0].Trim()) == "192" && (sIPParts[1].Trim()) == "168"))
                    bRet = true;
                else
                    bRet = false;
            }
            else
                throw new System.Exception("Invalid IP format <" + sIP + ">.");

            return bRet;
        }

        /// <summary>
        /// This function will adjust the length of a one dimentional array
        /// </summary>
        /// <param name="oCurArray"></param>
        /// <param name="nNewLength"></param>
        /// <returns></returns>
        public static object[] ReDim1DArray(object[] oaCurArray, long nNewLength)
		{
		    object[] oNewArray = null;
		    // The overlap is copied and the rest is left null. A length-5 array resized to 3 keeps
		    // elements 0–2; resized to 7, it gets two trailing nulls. A negative length throws
		    // OverflowException, and a null source throws NullReferenceException.
		    oNewArray = new object[nNewLength];

			for(long nCount = 0; nCount < oaCurArray.GetLength(0) && nCount < nNewLength; nCount++)
			{
				oNewArray[nCount] = oaCurArray[nCount];

			}

			return oNewArray;
		}
        /// <summary>
        /// This function will adjust the length of a two dimentional array
        /// </summary>
        /// <param name="oCurArray"></param>
        /// <param name="nNewWidth"></param>
        /// <param name="nNewHeight"></param>
        /// <returns></returns>
        public static object[,] ReDim2DArray(object[,] oaCurArray, long nNewWidth, long nNewHeight)
		{
			object[,] oNewArray = null;
			oNewArray = new object[nNewWidth, nNewHeight];
			// Keeps the overlapping top-left block: 4×3 resized to 2×5 copies [0..1, 0..2] and
			// leaves the rest null.
			for(long nCountW = 0; nCountW < oaCurArray.GetLength(0) && nCountW < nNewWidth; nCountW++)
			{
				for(long nCountH = 0; nCountH < oaCurArray.GetLength(1) && nCountH < nNewHeight; nCountH++)
				{
					oNewArray[nCountW, nCountH] = oaCurArray[nCountW, nCountH];
				}
			}


			return oNewArray;
		}

        /// <summary>
        /// this function will return a registered channel by its name, this function will
        /// return null if the channel is not connected
        /// </summary>
        /// <param name="sChannelName"></param>
        /// <returns></returns>
        public static TcpChannel GetRegisteredChannel(string sChannelName)
        {
            IChannel[] oRegisteredChannels = ChannelServices.RegisteredChannels;

            for (int i = 0; i < oRegisteredChannels.Length; i++)
            {
                // The first channel with that name is returned, and the cast throws
                // InvalidCastException if it is not a TcpChannel. null means no registered channel
                // has the name.
                if (oRegisteredChannels[i].ChannelName == sChannelName)
                    return (TcpChannel)oRegisteredChannels[i];
            }

            return null;
        }

        /// <summary>
        /// this function will return a true if the channel is already registered
        /// </summary>
        /// <param name="sChannelName"></param>
        /// <returns></returns>
        public static bool IsChannelRegistered(string sChannelName)
        {
            foreach (IChannel chan in ChannelServices.RegisteredChannels)
            {
                if (chan.ChannelName == sChannelName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// this function will write a message to the debug output
        /// </summary>
        /// <param name="sDebugFileName"></param>
        /// <param name="sDebugMessage"></param>
        public static void WriteToDebugFile(string sDebugFileName, string sDebugMessage)
        {
            try
            {
                // Defaults here are writing on, timestamp on and no indent.
                WriteToDebugFile(sDebugFileName, true, true, 0, sDebugMessage);
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", e);
            }
        }
        /// <summary>
        /// this function will write a message to the debug output, allow the user to turn the
        /// output on or off like in a #Define statment
        /// </summary>
        /// <param name="sDebugFileName"></param>
        /// <param name="bWriteToFile"></param>
        /// <param name="sDebugMessage"></param>
        public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, string sDebugMessage)
        {
            try
            {
                // Timestamp on, no indent.
                WriteToDebugFile(sDebugFileName, bWriteToFile, true, 0, sDebugMessage);
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", e);
            }
        }
        /// <summary>
        /// this function will write a message to the debug output, allow the user to turn the
        /// output on or off like in a #Define statment, also alows the user to indent the 
        /// messages by a tab for each level passed
        /// </summary>
        /// <param name="sDebugFileName"></param>
        /// <param name="bWriteToFile"></param>
        /// <param name="nLevel"></param>
        /// <param name="sDebugMessage"></param>
        public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, long nLevel, string sDebugMessage)
        {
            try
            {
                // Timestamp on.
                WriteToDebugFile(sDebugFileName, bWriteToFile, true, nLevel, sDebugMessage);
            }
            catch (Exception e)
            {
                throw new Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", e);
            }
        }

        /// <summary>
        /// this function will write a message to the debug output, allow the user to turn the
        /// output on or off like in a #Define statment, also alows the user to indent the 
        /// messages by a tab for each level passed, and allow them to take off the time stamp
        /// when putting out a cleaner log file.
        /// </summary>
        /// <param name="sDebugFileName"></param>
        /// <param name="bWriteToFile"></param>
        /// <param name="bAddTimeStamp"></param>
        /// <param name="nLevel"></param>
        /// <param name="sDebugMessage"></param>
        public static void WriteToDebugFile(string sDebugFileName, bool bWriteToFile, bool bAddTimeStamp, long nLevel, string sDebugMessage)
        {
            System.IO.StreamWriter oDebugFile = null;
            string sWrite = "";
            bool bTryAgain = true;
            long nWaitLoop = 0;

            try
            {
                // With bWriteToFile false, nothing is opened or written.
                if (bWriteToFile == true)
                {
                    //hehe, unsuspecting c# doesn't allow files be opened with no share, this is crazzy, so this is the ugly
                    //way of dealing with it.
                    while (bTryAgain == true)
                    {
                        // The file is opened in append mode, which creates it if it is missing. An
                        // IOException, such as another writer holding the file, is retried at once
                        // without waiting. The 22nd failure throws, and that throw, like every
                        // other error in this method, is swallowed by the outer catch, so callers
                        // never receive an exception from here.
                        try
                        {
                            oDebugFile = new StreamWriter(sDebugFileName, true);

                            bTryAgain = false;
                        }
                        catch (System.IO.IOException e)
                        {
                            //if we've been trying for 20 tries, just exit
                            if (nWaitLoop++ > 20)
                            {
                                throw new Exception("IxtaLia.DSMisc.WriteToDebugFile Failed.", e);
                            }
                        }
                    }

                    // Each line is "hh:mm:ss.fffffff - " on a 12-hour clock with seven fractional
                    // digits, then one tab per level, then the message. For level 2 that gives
                    // "03:15:07.1234567 - \t\tmsg".
                    if (bAddTimeStamp == true)
                    {
                        //calc the tab stop first
                        sWrite = System.DateTime.Now.ToString("hh:mm:ss.fffffff") + " - ";
                    }
                    if (nLevel > 0)
                    {
                        for (int i = 0; i < nLevel; i++)
                        {
                            sWrite += "\t";
                        }
                    }

                    //then append the message
                    sWrite += sDebugMessage;

                    oDebugFile.WriteLine(sWrite);
                    oDebugFile.Close();
                }
            }
            catch (Exception)
            {
                //dont allow this to propagate, want to make sure it doesn't affect the main process,
                //but still wont be using the try/catch mojo anywhere unnecessary
            }
        }

        /// <summary>
        /// This class will provide an abstraction layer that will allow us to convert types even if
        /// the default cast won't work
        /// </summary>
        public class TypeUtils
        {
            public static string GetSafeStr(object oStr)
            {
                string sRet = string.Empty;

                try
                {
                    // Convert.ToString returns "" for null, and the catch leaves "" for any
                    // conversion that throws.
                    sRet = System.Convert.ToString(oStr);
                }
                catch
                {
                }

                return sRet;
            }

            public static long GetSafeLng(object oLng)
            {
                long nRet = 0;

                // A null argument throws NullReferenceException from GetType. Only string, long,
                // int and double are converted; any other type, such as float or short, gives 0. A
                // double is rounded to even, so 2.5 gives 2 and 3.5 gives 4. A non-numeric string
                // gives 0.
                if (oLng.GetType() == typeof(string))
                {
                    string sInput = (string)oLng;
                    if (DSMisc.IsNumericLong(sInput) == true)
                        nRet = System.Convert.ToInt64(sInput);
                }
                else if (oLng.GetType() == typeof(long) || oLng.GetType() == typeof(int))
                    nRet = System.Convert.ToInt64(oLng);
                else if (oLng.GetType() == typeof(double))
                    nRet = System.Convert.ToInt64(oLng);

                return nRet;
            }

            public static int GetSafeInt(object oInt)
            {
                int nRet = 0;

                // Only string, long and int are converted, so a double gives 0. A string or long
                // outside the int range passes the check but makes Convert.ToInt32 throw an
                // uncaught OverflowException.
                if (oInt.GetType() == typeof(string))
                {
                    string sInput = (string)oInt;
                    if (DSMisc.IsNumericLong(sInput) == true)
                        nRet = System.Convert.ToInt32(sInput);
                }
                else if (oInt.GetType() == typeof(long) || oInt.GetType() == typeof(int))
                    nRet = System.Convert.ToInt32(oInt);

                return nRet;
            }

            public static double GetSafeDbl(object oDbl)
            {
                double dRet = 0;

                // Accepts string, double, int and long; float and other types give 0, and null
                // throws from GetType.
                if (oDbl.GetType() == typeof(string))
                {
                    string sInput = (string)oDbl;
                    if (DSMisc.IsNumericDouble(sInput) == true)
                        dRet = System.Convert.ToDouble(sInput);
                }
                else if (oDbl.GetType() == typeof(double) || oDbl.GetType() == typeof(int) || oDbl.GetType() == typeof(long))
                    dRet = System.Convert.ToDouble(oDbl);

                return dRet;
            }

            public static bool GetSafeBool(object oBool)
            {
                bool bRet = false;

                // A string counts as true only when it reads "true", ignoring case and surrounding
                // spaces, so "1" or "yes" give false. Non-bool, non-string types give false.
                if (oBool.GetType() == typeof(string))
                {
                    string sInput = (string)oBool;
                    if (sInput.ToLower().Trim() == "true")
                        bRet = true;
                }
                else if (oBool.GetType() == typeof(bool))
                    bRet = System.Convert.ToBoolean(oBool);

                return bRet;
            }
        }

        /// <summary>
        /// This class will provide extra graphic manipulation tools
        /// </summary>
        public class Graphics
        {
            /// <summary>
            /// This function will be used to convert a 8 bimap into a 32 bit bitmap
            /// </summary>
            /// <param name="oBitmap"></param>
            /// <returns></returns>
            public static Bitmap ConvertIndexedToRGBBitMap(Bitmap oSourceBitmap)
            {
                // The bitmap goes through a PNG file and then a memory stream so that the returned
                // Bitmap holds no lock on the file, which lets the File.Delete below succeed. The
                // file name is fixed inside the app path, so two conversions at once would share
                // it.
                MemoryStream oMemStream = null;
                Bitmap oRetBitmap = null;

                //have to do this little trick because this function doesn't actually perform the conversion
                //but instead it creates a new bitmap and drops the save condition, such as the palette data.
                oSourceBitmap.Save(DSMisc.GetDevelopmentAppPath() + "tmpGOBEditorFileConversion.Png", System.Drawing.Imaging.ImageFormat.Png);

                // A Bitmap built from a path keeps that file locked until it is disposed.
                oRetBitmap = new Bitmap(DSMisc.GetDevelopmentAppPath() + "tmpGOBEditorFileConversion.Png");
                oMemStream = new MemoryStream();
                oRetBitmap.Save(oMemStream, System.Drawing.Imaging.ImageFormat.Png);

                //release the returned bitmap because we can't copy it from memory until its released
                oRetBitmap.Dispose();
                oRetBitmap = null;

                //now recreate it
                oRetBitmap = new Bitmap(oMemStream);
                // The memory stream stays open because a Bitmap built from a stream needs that
                // stream for its whole life.
                File.Delete(DSMisc.GetDevelopmentAppPath() + "tmpGOBEditorFileConversion.Png");

                return oRetBitmap;
            }
        }
    }
}
