/*
 * Records that two entities collided and the application time when it happened. Zone keeps these
 * records in a list to recognise a pair that is already colliding, and drops each record once it
 * is more than five seconds old.
 */
using IxtaLia;
using BribeBex.StellarLanes.SharedDLL;

namespace BribeBex.StellarLanes.SharedDLL
{
	#region Collision instance

	public class CollisionInstance
	{
		#region member variables

		Entity m_oEntity1;
		Entity m_oEntity2;
		double m_nAppTimeOfCollision;

		#endregion

		#region construction

		public CollisionInstance(Entity oEntity1, Entity oEntity2, double nCurrentAppTime)
		{
			m_oEntity1 = oEntity1;
			m_oEntity2 = oEntity2;
			m_nAppTimeOfCollision = nCurrentAppTime;
		}

		#endregion

		public Entity Entity1
		{
			set { m_oEntity1 = value; }
			get { return m_oEntity1; }
		}

		public Entity Entity2
		{
			set { m_oEntity2 = value; }
			get { return m_oEntity2; }
		}

		public double AppTimeOfCollision
		{
			set { m_nAppTimeOfCollision = value; }
			get { return m_nAppTimeOfCollision; }
		}
	}

	#endregion
}
