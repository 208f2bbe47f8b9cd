/*
 * A missile entity that applies thrust along its facing between 0.5 and 5 seconds of life. It
 * explodes when it hits an armed target of another owner that is not loot, or when it takes
 * damage. Advance runs each frame: it plays the launch and explosion sounds once on clients,
 * accelerates the missile, and drives the client-only thrust emitter through UpdatePMData and
 * ShutOffPM, which share m_sThrustPMGUID. Collision and DealDamage set m_bExploding and
 * m_nExplosionStartTime. GetExplosionFrame turns that start time into the frame that Render,
 * removal and GetRegions depend on.
 */
using System;
using IxtaLia;
using Microsoft.DirectX;
using System.Collections;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for XMissile.
	/// </summary>
	public class XMissile : Entity
	{
		/// <summary>
		/// A value of 0 means the explosion time is not set yet. Advance fills it from
		/// TotalElapsedTime if m_bExploding is true while this is still 0; DeSerialize restores the
		/// flag but not this time.
		/// </summary>
		private double m_nExplosionStartTime;
		
		private bool  m_bExploding;
		private bool  m_bHavePlayedExplodingSound;
		private bool  m_bHavePlayedLaunchSound;
		private string m_sThrustPMGUID = "";
		/// <summary>
		/// The sprite is 4 wide and 16 long. The hit radius is half the length (8) in flight and
		/// the full length (16) while exploding.
		/// </summary>
		private Vector2 m_vSize = new Vector2(4, 16);
		/// <summary>
		/// Before 0.5 seconds a collision turns the missile into a dud instead of an explosion.
		/// Thrust stops after 5 seconds.
		/// </summary>
		private double m_nSecondsTillActivation = .5;
		private double m_nSecondsTillDeActivation = 5;

		/// <summary>
		/// Impact damage is dealt once. Explode damage is a rate, multiplied by the frame's elapsed
		/// time on each touching frame, so a 0.02 second frame deals 3.
		/// </summary>
		private double m_nImpactDamage = 350;
		private double m_nExplodeDamage = 150;

		public XMissile()
			: base()
		{
			this.MaxVelocity = 0;
			this.EntityType = enumEntityType.Projectile;
		}

		#region public override void Advance(Session oSession, double nElapsedTime)

		public override void Advance(Session oSession, double nElapsedTime)
		{
			// Acceleration in units per second squared. At 60 frames per second this adds about
			// 4.33 to the speed each frame.
			double nAxialThrust = 260;
			base.Advance(oSession, nElapsedTime);

			if(!this.IsDead)
			{
				if(this.m_bExploding && !this.m_bHavePlayedExplodingSound && ! Globals.Inst().IAmTheServer)
				{
					this.m_bHavePlayedExplodingSound = true;
					Globals.PlaySound("XMissile_Explosion", this.Location);
				}

				if(!this.m_bHavePlayedLaunchSound && ! Globals.Inst().IAmTheServer)
				{
					this.m_bHavePlayedLaunchSound = true;
					Globals.PlaySound("XMissile_Launch", this.Location);
				}

				// Covers an explosion flag that was set without a start time.
				if(m_bExploding && m_nExplosionStartTime == 0)
				{
					m_nExplosionStartTime = this.TotalElapsedTime;
				}

				if(this.TotalElapsedTime > this.m_nSecondsTillActivation)
				{
					this.RecoilsAfterCollision = false;
				}
			
				//Fire the engines up!
				if(this.TotalElapsedTime > this.m_nSecondsTillActivation && this.TotalElapsedTime < m_nSecondsTillDeActivation && !m_bExploding)
				{
					// Thrust points along Angle − π/2. At Angle 0 this is cos = 0 and sin = −1, so
					// the missile accelerates toward −Y.
					this.Vel = new Vector2((float)(this.Vel.X + Math.Cos(this.Angle - (Math.PI/2)) * nAxialThrust * nElapsedTime),
						(float)(this.Vel.Y + Math.Sin(this.Angle - (Math.PI/2)) * nAxialThrust * nElapsedTime));
					this.UpdatePMData();
				}
				else if(!Globals.Inst().IAmTheServer)
				{
					// Runs every frame outside the thrust window. After the first call ShutOffPM
					// does nothing, because the GUID is already empty.
					this.ShutOffPM();
				}
			}
			else
			{
				this.ShutOffPM();
			}


			//Remove
			if( (this.TotalElapsedTime > 7 && !this.IsDead) ||
				(this.TotalElapsedTime > 40 && this.IsDead) ||
				(this.m_bExploding && this.GetExplosionFrame() > 9))
			{
				// The missile is removed when it has been alive for more than 7 seconds, dead for
				// more than 40 seconds, or exploding past frame 9. At 0.03 seconds per frame, that
				// last case is reached about 0.30 seconds after the blast starts.
				oSession.RemoveEntity(this);
			}
		}
		#endregion //public override void Advance(Session oSession, double nElapsedTime)

		#region public override void Render(RenderSettings oRenderSettings)

		public override void Render(RenderSettings oRenderSettings)
		{
			string sFXName = "";
			LoadedTexture oTexture = null;
			Vector2 vPt = new Vector2();
			Vector2 vPt2 = new Vector2();
			System.Drawing.Rectangle oDest = new System.Drawing.Rectangle();

			// Only the top-down view draws the missile, and nothing is drawn in the editor.
			if(oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor)
			{
				vPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, this.Pos);

				if(this.m_bExploding && GetExplosionFrame() <= 9)
				{
					// Frames 0 to 9 pick textures whose names end in the frame number.
					sFXName = "XMissile_Explo_" + GetExplosionFrame();
					oTexture = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sFXName);
					// The origin is shifted by the unscaled texture size, and the size is doubled
					// and zoomed. So at zoom 1 a 32 by 32 texture fills a 64 by 64 square centred
					// on the missile.
					oDest = new System.Drawing.Rectangle((int)(vPt.X - oTexture.Size.X), (int)(vPt.Y - oTexture.Size.Y), (int)(oTexture.Size.X * 2 * oRenderSettings.ZoomLevel), (int)(oTexture.Size.Y * 2 * oRenderSettings.ZoomLevel));
					Globals.Inst().GameEngine.RenderTexture2D(sFXName, System.Drawing.Rectangle.Empty, oDest, new Vector2(0,0), 0, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
				}
				else
				{
					// The top-left corner in world space is Pos − (2, 8). The rectangle is rotated
					// by Angle about its own centre.
					vPt2 = new Vector2((float)(Pos.X - m_vSize.X/2), (float)(Pos.Y - m_vSize.Y/2));
					vPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vPt2);

					oDest = new System.Drawing.Rectangle((int)vPt.X, (int)vPt.Y, (int)(this.m_vSize.X*oRenderSettings.ZoomLevel), (int)(this.m_vSize.Y*oRenderSettings.ZoomLevel));			

					Globals.Inst().GameEngine.RenderTexture2D("XMissile_Projectile", System.Drawing.Rectangle.Empty, oDest, new Vector2(oDest.Width/2f, oDest.Height/2f), this.Angle, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
				}
			}
		}

		#endregion //public override void Render(RenderSettings oRenderSettings)

		#region private void UpdatePMData()

		/// <summary>
		/// Runs only on clients. It reuses the emitter that the stored GUID points to, or starts a
		/// new one when the GUID is empty or the manager is no longer found.
		/// </summary>
		private void UpdatePMData()
		{
			Vector2 vPoint = new Vector2();
			Vector2 vRotatedPt = new Vector2();
			DSParticleManager oPM = null;
			double nDir = 0;

			if(!Globals.Inst().IAmTheServer)
			{
				if(this.m_sThrustPMGUID.Length > 0)
				{
					oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(this.m_sThrustPMGUID);
				}
     
				if(oPM == null)
				{
					oPM = SLEntityEffect.StartMissileThrust(new Microsoft.DirectX.Vector2(0,0), new Microsoft.DirectX.Vector2(0,0), this.Location.ZoneID.ToString());
					m_sThrustPMGUID = oPM.GUID;
				}

				nDir = Angle + (Math.PI);
				// This is the tail point, Pos + (0, 8), before GetRotatedWorldPt rotates it.
				vPoint = new Vector2((float)Pos.X, (float)(Pos.Y + m_vSize.Y/2));
				vRotatedPt = GetRotatedWorldPt(vPoint);
				// The emit direction Angle + π/2 is the reverse of the thrust direction.
				nDir = Angle + (Math.PI/2);

				oPM.EmitterPosition = new Microsoft.DirectX.Vector2(vRotatedPt.X, vRotatedPt.Y);
				oPM.EmitterDirection = new Microsoft.DirectX.Vector2((float)Math.Cos(nDir), (float)Math.Sin(nDir));

				// A speed of 0 gives 50, 250 gives 0 and 500 gives −50, so the exhaust slows as
				// the missile speeds up.
				oPM.EmitVelocity = 50 - (100 * (Vel.Length()/500));

				oPM.EmittersVelocity = new Vector2(0,0);
			}
		}

		#endregion //private void UpdatePMData()

		#region private void ShutOffPM()

		private void ShutOffPM()
		{
			DSParticleManager oPM = null;

			if(this.m_sThrustPMGUID.Length > 0)
			{
				oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(this.m_sThrustPMGUID);

				if(oPM != null)
				{
					oPM.RunDown = true;
				}

				if(this.m_bExploding && oPM != null)
				{
					// During an explosion the remaining particles last a third as long.
					oPM.ParticleLifeTimeInSeconds /= 3;
				}

				// Clearing the GUID makes the next UpdatePMData start a new emitter.
				this.m_sThrustPMGUID = "";
			}
		}

		#endregion //private void ShutOffPM()

		#region public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)

		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			// Dead missiles, the same owner and loot are ignored. The method returns true in every
			// case.
			if(!this.IsDead && oCollidedWith.OwnerSocketID != this.OwnerSocketID && oCollidedWith.EntityType != enumEntityType.Loot)
			{
				if(this.m_bExploding)
				{
					oCollidedWith.DealDamage(oSession, this, (nElapsedTime * this.m_nExplodeDamage), oCollisionRegion);
				}
				else if(this.TotalElapsedTime > this.m_nSecondsTillActivation)
				{
					this.RecoilsAfterCollision = false;
					this.m_bExploding = true;
					this.m_nExplosionStartTime = this.TotalElapsedTime;
					oCollidedWith.DealDamage(oSession, this, this.m_nImpactDamage, oCollisionRegion);
					
					this.Vel = new Vector2(0,0);
				}
				else
				{
					// Hitting something before arming makes the missile spin and go dead, so it
					// drifts without exploding.
					this.AngularMomentum = DSMisc.GetRnd() - .5;
					this.IsDead = true;
				}
			}
			return true;
		}

		#endregion //public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)

		#region public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)

		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			base.DealDamage(oSession, oEntityDealingDamage, nAmount, oDamageWhere);

			if(!this.m_bExploding)
			{
				this.ShutOffPM();
				// Any damage detonates the missile, and this reset lets even a dud explode.
				this.IsDead = false;

				this.RecoilsAfterCollision = false;
				this.m_bExploding = true;
				this.m_nExplosionStartTime = this.TotalElapsedTime;

				this.Vel = new Vector2(0,0);
			}
			// The return value is always 0, whatever base.DealDamage computed.
			return 0;
		}

		#endregion //public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)

		#region public override ArrayList GetRegions()

		public override ArrayList GetRegions()
		{
			RegionCircle oRegion = null;
			ArrayList oArray = new ArrayList();
			if(!this.m_bExploding)
			{
				oRegion = new RegionCircle(this.MostUpToDateLoc.Pos, this.m_vSize.Y/2);
			}
			else //If we are exploding we need a bigger region
			{
				oRegion = new RegionCircle(this.MostUpToDateLoc.Pos, this.m_vSize.Y);
			}
			oArray.Add(oRegion);
			return oArray;
		}

		#endregion //public override ArrayList GetRegions()

		#region private int GetExplosionFrame()
		private int GetExplosionFrame()
		{
			double nFrame = 0;
			double nSecsSinceExplosionStarted = 0;

			nSecsSinceExplosionStarted = this.TotalElapsedTime - m_nExplosionStartTime;
			
			// The frame is floor(seconds / 0.03), so 0.095 seconds gives frame 3.
			nFrame = Math.Floor(nSecsSinceExplosionStarted/0.03);

			if(nFrame < 0)
			{
				nFrame = 0;
			}

			return (int)nFrame;
		}
		#endregion //private int GetExplosionFrame()

		#region public override DSSerialize Serialize(Session oSession)

		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerial = new DSSerialize();
			oSerial.Set(0, base.Serialize(oSession));	
			// Slots 0 to 4 are written, but DeSerialize reads slots 0, 2, 3 and 4.
			oSerial.Set(1, m_nExplosionStartTime);
			oSerial.Set(2, m_bExploding);
			oSerial.Set(3, m_nImpactDamage);
			oSerial.Set(4, m_nExplodeDamage);
			return oSerial;	
		}

		#endregion //public override DSSerialize Serialize(Session oSession)

		#region public override void DeSerialize(Session oSession, DSSerialize oSerialize)

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_bExploding = oSerialize.GetBool(2);
			m_nImpactDamage = oSerialize.GetDouble(3);
			m_nExplodeDamage = oSerialize.GetDouble(4);
		}

		#endregion //public override void DeSerialize(Session oSession, DSSerialize oSerialize)	

		#region Public Getters and Setters

		public string ThrustPMGUID
		{
			get{return this.m_sThrustPMGUID;}
			set{this.m_sThrustPMGUID = value;}
		}	

		/// <summary>
		/// Destroying a missile awards no experience.
		/// </summary>
		public override long EXPValue
		{
			get{return 0;}
		}

		public double ImpactDamage
		{
			get{return this.m_nImpactDamage;}
			set{this.m_nImpactDamage = value;}
		}

		public double ExplodeDamage
		{
			get{return this.m_nExplodeDamage;}
			set{this.m_nExplodeDamage = value;}
		}

		#endregion //Public Getters and Setters
	}
}
