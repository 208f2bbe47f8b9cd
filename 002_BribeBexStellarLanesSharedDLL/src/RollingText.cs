/*
 * Extends Location with text to show, the application time the text started and a colour
 * defaulting to white, so a positioned piece of text can be timed and tinted.
 */
using System.Drawing;

namespace BribeBex.StellarLanes.SharedDLL 
{
	public class RollingText : Location
	{
		private double m_nAppTimeTextStarted = 0;
		
		private string m_sText = "";
		public string Text 
		{
			set { m_sText = value; }
			get { return m_sText; }
		}

		public double AppTimeTextStarted
		{
			set { m_nAppTimeTextStarted = value; }
			get { return m_nAppTimeTextStarted; }
		}

		private Color m_oColor = Color.White;
		public Color Color
		{
			set { m_oColor = value; }
			get { return m_oColor; }
		}
	}
}
