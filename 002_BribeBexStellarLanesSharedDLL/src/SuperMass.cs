/*
 * Describes an entity with a minimum radius, which is stored in slot 1 after the base entity's
 * data.
 */
using IxtaLia;

using DirectX = Microsoft.DirectX;



namespace BribeBex.StellarLanes.SharedDLL {
	public class SuperMass : Entity {
		private double m_nMinRadius;

		public override DSSerialize Serialize(Session oSession) {
			DSSerialize oRetval = new DSSerialize();

			oRetval.Set(0, base.Serialize(oSession));
			oRetval.Set(1, m_nMinRadius);

			return (oRetval);
		}
		public override void DeSerialize(Session oSession, DSSerialize oSerialize) {
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_nMinRadius = oSerialize.GetDouble(1);
		}


		public double MinRadius {
			get { return (m_nMinRadius); }
			set { m_nMinRadius = value; }
		}
	}
}
