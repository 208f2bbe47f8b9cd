/*
 * Carries the details of a failed file transfer to event handlers: the transfer ID, unique file
 * name, progress reached and error text.
 */
using System;

namespace IxtaLia
{
	public class DSFileTransferErrorEventArgs : EventArgs
	{

		double nProgress;
		string sUniqueFileName;
		long nTransferID;
		string sError;

		/// <summary>
		/// Stores each argument as given, with no checks; since every property has a public setter,
		/// a handler can overwrite these values.
		/// </summary>
		public DSFileTransferErrorEventArgs(long nTransferID, string sUniqueFileName, double nProgress, string sError)
		{
			this.nTransferID = nTransferID;
			this.sUniqueFileName = sUniqueFileName;
			this.nProgress = nProgress;
			this.sError = sError;
		}

		public double Progress
		{
			get { return nProgress; }
			set { nProgress = value; }
		}

		public string UniqueFileName
		{
			get { return sUniqueFileName; }
			set { sUniqueFileName = value; }
		}

		public long TransferID
		{
			get { return nTransferID; }
			set { nTransferID = value; }
		}
		public string Error
		{
			get { return sError; }
			set { sError = value; }
		}
	}
}
