/*
 * Pairs a chassis with two time values, both starting at zero.
 */
namespace BribeBex.StellarLanes.SharedDLL 
{
	public class RedChassis
	{
		public double m_nTimeRed        = 0;
		public double m_nTimeRedStarted = 0;
		public Chassis m_oChassis       = null;
	}
}
