using System;
namespace IxtaLia
{
	/// <summary>
	/// Event arguments for a frame update.
	/// 
	/// It contains the ElapsedTime since the last frame.
	/// 
	/// You also get the application time which can be useful.
	/// </summary>
    public class DSGameEngineArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction and have no setters, so every handler raised for
        /// the same frame reads the same times.
        /// </summary>
        private double m_dElapsedTime;
        private double m_dAppTime;

		/// <summary>
		/// Construct the DSGameEngineArgs.  This is basically going to hold the elapsed time,
		/// and the application time.
		/// </summary>
		/// <param name="dElapsedTime">Time elapsed since last frame.</param>
		/// <param name="dAppTime">Total time of Application that the Game Engine is Running.</param>
        public DSGameEngineArgs(double dElapsedTime, double dAppTime)
        {
            // The value is stored as given, with no check for negative or zero input. Units are
            // whatever the caller passes.
            m_dElapsedTime = dElapsedTime;
            m_dAppTime = dAppTime;
        }

		/// <summary>
		/// Get the amount of time elapsed since the last frame.
		/// </summary>
        public double ElapsedTime
        {
            get { return m_dElapsedTime; }
        }


		/// <summary>
		/// Get the amount of time that the application (this) has been 
		/// running for.
		/// </summary>
        public double AppTime
        {
            get { return m_dAppTime; }
        }

    }
}
