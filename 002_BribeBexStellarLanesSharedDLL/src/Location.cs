/*
 * Holds an object's position, velocity, angle and spin, plus its zone, and steps them forward in
 * time. Advance caps speed and spin, integrates the motion, and bounces the velocity off the edges
 * of a field that is centred on the origin and sized by the session. Serialize and DeSerialize use
 * the same nine slots in the same order.
 */
using IxtaLia;

using Direct3D = Microsoft.DirectX.Direct3D;
using DirectX = Microsoft.DirectX;
using DXKeys = Microsoft.DirectX.DirectInput.Key;




namespace BribeBex.StellarLanes.SharedDLL {
	public class Location {
		private DirectX.Vector2 m_vPos = DirectX.Vector2.Empty;
		private DirectX.Vector2 m_vVel = DirectX.Vector2.Empty;

		private DSNetPKey m_oZoneID;			// Zone of where it is.

		private double m_nAngularMomentum;
		private double m_nAngle;

		/// <summary>
		/// A max value of 0 turns off the matching cap in Advance.
		/// </summary>
		private double m_nMaxVelocity = 1200;
		private double m_nMaxAngularVelocity = 4;


		public Location() {
		}
		public Location(Location oLocationToCopyFrom) {
			Pos = oLocationToCopyFrom.Pos;
			Vel = oLocationToCopyFrom.Vel;
			AngularMomentum = oLocationToCopyFrom.AngularMomentum;
			Angle = oLocationToCopyFrom.Angle;
			MaxVelocity = oLocationToCopyFrom.MaxVelocity;
			MaxAngularVelocity = oLocationToCopyFrom.MaxAngularVelocity;

			// A new key is built so the copy doesn't share the source's zone key object.
			ZoneID = new DSNetPKey(oLocationToCopyFrom.ZoneID.HighNumber, oLocationToCopyFrom.ZoneID.LowNumber);
		}



		public void Advance(Session oSession, double nElapsedTime) {
			double nSlowDown = 0;

			if (m_nMaxVelocity > 0) {
				if (Vel.Length() > m_nMaxVelocity) {
					// Eventually, slows to this:
					nSlowDown = (Vel.Length() / m_nMaxVelocity) - 1;
					// The three steps work out to MaxVelocity / speed, so the speed is set to
					// exactly the cap; 2400 against 1200 gives 1 → 0.5 → 0.5, so the speed becomes
					// 1200.
					nSlowDown = nSlowDown / (nSlowDown + 1);
					nSlowDown = 1 - nSlowDown;
					Vel = new DirectX.Vector2((float)(Vel.X * nSlowDown), (float)(Vel.Y * nSlowDown));
				}
			}

			// Make sure it doesn't exceed the max rot velocity:
			if (m_nMaxAngularVelocity != 0 && AngularMomentum > m_nMaxAngularVelocity) {
				AngularMomentum = m_nMaxAngularVelocity;
			}
			else if (m_nMaxAngularVelocity != 0 && AngularMomentum < -m_nMaxAngularVelocity) {
				AngularMomentum = -m_nMaxAngularVelocity;
			}


			// Integrate the ship motion:
			Pos = new DirectX.Vector2(Pos.X + Vel.X * (float)nElapsedTime, Pos.Y + Vel.Y * (float)nElapsedTime);
			Angle = Angle + AngularMomentum * nElapsedTime;
			// The angle is kept normalized after each step.
			Angle = DSMath.NormalizeRadAngle(Angle);

			// Make sure it stays inside the game field:
			if (Pos.X < -oSession.Width / 2 && Vel.X < 0) Vel = new DirectX.Vector2(Vel.X * -1, Vel.Y);
			if (Pos.X > oSession.Width / 2 && Vel.X > 0) Vel = new DirectX.Vector2(Vel.X * -1, Vel.Y);
			if (Pos.Y < -oSession.Height / 2 && Vel.Y < 0) Vel = new DirectX.Vector2(Vel.X, Vel.Y * -1);
			if (Pos.Y > oSession.Height / 2 && Vel.Y > 0) Vel = new DirectX.Vector2(Vel.X, Vel.Y * -1);
		}
		public virtual DSSerialize Serialize() {
			DSSerialize oRetval = new DSSerialize();

			oRetval.Set(0, Pos.X);
			oRetval.Set(1, Pos.Y);
			oRetval.Set(2, Vel.X);
			oRetval.Set(3, Vel.Y);

			oRetval.Set(4, Angle);
			oRetval.Set(5, AngularMomentum);
			oRetval.Set(6, MaxVelocity);
			oRetval.Set(7, MaxAngularVelocity);

			oRetval.Set(8, ZoneID.Serialize());

			return oRetval;
		}
		public virtual void DeSerialize(DSSerialize oSerialize) {
			float X = 0;
			float Y = 0;

			X = oSerialize.GetFloat(0);
			Y = oSerialize.GetFloat(1);
			Pos = new DirectX.Vector2(X, Y);
			X = oSerialize.GetFloat(2);
			Y = oSerialize.GetFloat(3);
			Vel = new DirectX.Vector2(X, Y);

			Angle = oSerialize.GetDouble(4);
			AngularMomentum = oSerialize.GetDouble(5);
			MaxVelocity = oSerialize.GetDouble(6);
			MaxAngularVelocity = oSerialize.GetDouble(7);

			// A placeholder key is created first and then filled from slot 8.
			ZoneID = new DSNetPKey(-1, -1);
			ZoneID.DeSerialize((DSSerialize)oSerialize.Get(8));
		}


		public DSNetPKey ZoneID {
			get { return m_oZoneID; }
			set { m_oZoneID = value; }
		}
		public DirectX.Vector2 Pos {
			get { return m_vPos; }
			set { m_vPos = value; }
		}
		public DirectX.Vector2 Vel {
			get { return m_vVel; }
			set {
				// If either component is above 30000, the whole velocity is reset to zero.
				if (value.X > 30000 || value.Y > 30000) {
					m_vVel = new DirectX.Vector2(0, 0);
				}
				else {
					m_vVel = value;
				}
			}
		}
		public double AngularMomentum {
			get { return m_nAngularMomentum; }
			set { m_nAngularMomentum = value; }
		}
		public double Angle {
			get { return m_nAngle; }
			set { m_nAngle = value; }
		}
		public double MaxVelocity {
			get { return m_nMaxVelocity; }
			set { m_nMaxVelocity = value; }
		}
		public double MaxAngularVelocity {
			get { return m_nMaxAngularVelocity; }
			set { m_nMaxAngularVelocity = value; }
		}
	}
}
