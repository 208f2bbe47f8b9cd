using Microsoft.DirectX;

namespace IxtaLia {
	/// <summary>
	/// The particle pool's record. Its fields are public because the manager rewrites them in place
	/// every step.
	/// </summary>
	public class DSParticle {
		public Vector2 m_vPosition;
		public Vector2 m_vVelocity;
		public double m_dCreationTime;
		public double m_dLifeTimeOfParticle;

		public DSParticle() {
		} //End DSParticle
	} //End DSParticle
} //End IxtaLia
