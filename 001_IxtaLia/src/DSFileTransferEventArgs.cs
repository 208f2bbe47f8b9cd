/*
 * Carries a file transfer's ID, unique file name and progress to event handlers; each value is set
 * by the constructor and stays writable through its property.
 */
using System;

namespace IxtaLia
{
	/// <summary>
	/// The Serializable attribute lets runtime serializers that honour it copy the three fields.
	/// </summary>
	[Serializable()]
	public class DSFileTransferEventArgs : EventArgs
	{

		double nProgress;
		string sUniqueFileName;
		long nTransferID;

		public DSFileTransferEventArgs(long nTransferID, string sUniqueFileName, double nProgress)
		{
			this.nTransferID = nTransferID;
			this.sUniqueFileName = sUniqueFileName;
			this.nProgress = nProgress;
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
	}
}
