/*
 * Defines the projectile entities the session moves, collides, draws and sends over the network.
 * Each Advance call moves the entity and decides when it leaves the session. Client-only sounds
 * are played once, and a hit switches the entity into an exploding state that stops its motion.
 * Collision deals damage when the entity hits something owned by another socket and flips that
 * exploding state. Render and GetRegions both read that state, so drawing and the hit circle
 * change together. Projectile is the configurable base for the homing, accelerating and attaching
 * subclasses further down, while the two standalone classes hard-code their damage, size and
 * timings.
 */
using System;
using System.Collections;
using System.Drawing;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Microsoft.DirectX;


namespace BribeBex.StellarLanes.SharedDLL
{
	public class UrquanPlasmaProjectile : Entity
	{

		#region Members
		/// <summary>
		/// Flight sprite is one grid cell wide and two tall; its Y also sets the collision radius
		/// in GetRegions.
		/// </summary>
		private Vector2 m_vSize = new Vector2(GraphicConstants.m_cGRID_WIDTH, 2 * GraphicConstants.m_cGRID_HEIGHT);
		/// <summary>
		/// Time, in the entity's own TotalElapsedTime, at which the explosion began;
		/// GetExplosionFrame counts frames from it.
		/// </summary>
		double m_nExplosionStartTime;
		bool m_bExploding;
		/// <summary>
		/// Damage dealt once, on the first hit.
		/// </summary>
		double m_nImpactDamage = 40;
		/// <summary>
		/// Damage per second dealt to anything touching the explosion, scaled by the tick length in
		/// Collision.
		/// </summary>
		double m_nExplodeDamage = 5;
		/// <summary>
		/// Each sound flag makes its sound play at most once per instance.
		/// </summary>
		bool m_bHavePlayedExplodingSound = false;
		bool m_bHavePlayedLaunchSound = false;

		#endregion

		#region Constructors
		public UrquanPlasmaProjectile()
		{
			this.RecoilsAfterCollision = false;
			this.MaxVelocity = 0;  
			this.EntityType = enumEntityType.Projectile;	
		}
		#endregion

		public override void Advance(Session oSession, double nElapsedTime)
		{
			// DeSerialize does not restore the start time, so on a receiving side it is still zero
			// when the first exploding tick arrives and is taken from the current age here.
			if (m_bExploding && m_nExplosionStartTime == 0)
			{
				m_nExplosionStartTime = TotalElapsedTime;
			}
			// Sounds are skipped on the server so only clients play them.
			if (m_bExploding && !m_bHavePlayedExplodingSound && !Globals.Inst().IAmTheServer)
			{
				m_bHavePlayedExplodingSound = true;
				Globals.PlaySound("Urquan_Plasma_Explosion", Location );
			}
			if (!m_bHavePlayedLaunchSound && !Globals.Inst().IAmTheServer)
			{
				m_bHavePlayedLaunchSound = true;
				Globals.PlaySound("Urquan_Plasma_Launch", Location );
			}

			// Hard lifetime of 3 seconds whether or not the projectile has hit anything.
			if (TotalElapsedTime > 3)
			{
				oSession.RemoveEntity(this);
			}
			// While exploding, base.Advance is skipped so the entity stays in place. The timers
			// are still advanced by hand so the explosion frames keep counting and network sends
			// still fall due.
			if (!m_bExploding)
			{
				base.Advance(oSession,nElapsedTime);
			}
			else
			{
				TimeSinceLastLiteSend += nElapsedTime;
				TotalElapsedTime      += nElapsedTime;
				TimeSinceLastCollision+= nElapsedTime;
				TimeSinceLastFullSend += nElapsedTime;
			}

			// Frames run 0 to 19 at 0.04 s each, so the explosion lasts 0.8 s. At 0.81 s,
			// floor(0.81 / 0.04) = 20 and the entity is removed.
			if (m_bExploding && GetExplosionFrame() > 19)
			{
				oSession.RemoveEntity(this);
			}
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			double nAngle = 0;
			string sSpriteName = "";
			LoadedTexture oTexture = null;
			System.Drawing.Rectangle oDestRect = System.Drawing.Rectangle.Empty;
			Vector2 vPosOnScreen = Vector2.Empty;
			// Drawn only in the Topside pass and never on the editor screen.
			if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor)
			{
				vPosOnScreen = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, Pos);
				if (m_bExploding && GetExplosionFrame() <= 19)
				{
					sSpriteName = "Plasma_Explo_" + GetExplosionFrame();
					oTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sSpriteName);
					// The offset uses half the unscaled texture size, while width and height are
					// multiplied by the zoom level.
					oDestRect = new Rectangle((int)(vPosOnScreen.X - oTexture.Size.X / 2), (int)(vPosOnScreen.Y - oTexture.Size.Y / 2), (int)(oTexture.Size.X * oRenderSettings.ZoomLevel), (int)(oTexture.Size.Y * oRenderSettings.ZoomLevel));

					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D(sSpriteName, Rectangle.Empty, oDestRect, new Vector2(0, 0), 0, oRenderSettings.PercentTransparent, false,oRenderSettings.BaseDrawColor.ToArgb());
				}
				else
				{
					oDestRect = new Rectangle((int)(vPosOnScreen.X - m_vSize.X / 2), (int)(vPosOnScreen.Y - m_vSize.Y / 2), (int)(m_vSize.X * oRenderSettings.ZoomLevel), (int)(m_vSize.Y * oRenderSettings.ZoomLevel));
					// The heading comes from the velocity vector. The extra PI/2 in the call below
					// turns the sprite to match it.
					nAngle = DSMath.CalculateRadAngle(0, 0, Vel.X, Vel.Y);
					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D("Plasma_Projectile", Rectangle.Empty, oDestRect, new Vector2(m_vSize.X / 2, m_vSize.Y / 2), nAngle + Math.PI / 2, oRenderSettings.PercentTransparent, false,oRenderSettings.BaseDrawColor.ToArgb());
				}
			}
		}

		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			// Hits on entities with the same owner socket, and on Loot, are ignored and return
			// false.
			if (oCollidedWith.OwnerSocketID != OwnerSocketID && oCollidedWith.EntityType != enumEntityType.Loot)
			{
				// Once exploding, every contact deals damage proportional to the tick. A 0.1 s
				// tick with ExplodeDamage 5 deals 0.5.
				if (m_bExploding && m_nExplodeDamage > 0)
				{
					oCollidedWith.DealDamage(oSession, this, nElapsedTime * m_nExplodeDamage, oCollisionRegion);
				}
				else if (!m_bExploding)
				{
					// First hit: enter the exploding state, deal the full impact damage and stop
					// dead.
					m_bExploding = true;
					m_nExplosionStartTime = TotalElapsedTime;
					RecoilsAfterCollision = false;
					oCollidedWith.DealDamage(oSession, this, m_nImpactDamage, oCollisionRegion); 
					Vel = new Vector2(0, 0);
				}
				return true;
			}
			return false;
		}

		public override ArrayList GetRegions()
		{
			RegionCircle oReturn = null;
			ArrayList oReg = new ArrayList();
			// The exploding circle has twice the flight radius: m_vSize.Y instead of m_vSize.Y /
			// 2.
			if (m_bExploding)
			{
				oReturn = new RegionCircle(MostUpToDateLoc.Pos,m_vSize.Y);
			}
			else
			{
				oReturn = new RegionCircle(MostUpToDateLoc.Pos,m_vSize.Y / 2);
			}
				
			oReg.Add(oReturn);
			return oReg;
		}
		private int GetExplosionFrame()
		{
			double nSecElapsed = TotalElapsedTime - m_nExplosionStartTime;
			// One frame per 0.04 s since the explosion began. Negative elapsed time is clamped to
			// frame 0.
			int nReturn = (int)Math.Floor(nSecElapsed / 0.04);
			if (nReturn < 0)
				nReturn = 0;
			return nReturn;
		}

		public override  IxtaLia.DSSerialize Serialize(Session oSession)
		{
			IxtaLia.DSSerialize oReturn = new DSSerialize();
			// Slot 0 holds the base entity state, and slots 1 to 4 this class's fields.
			// DeSerialize must read the same indices.
			oReturn.Set(0,base.Serialize(oSession));
			oReturn.Set(1,m_nExplosionStartTime);
			oReturn.Set(2,m_bExploding);
			oReturn.Set(3,m_nImpactDamage);
			oReturn.Set(4,m_nExplodeDamage);
			return oReturn;
		}
		public override void DeSerialize(Session oSession, IxtaLia.DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_bExploding = oSerialize.GetBool(2);
			m_nImpactDamage = oSerialize.GetDouble(3);
			m_nExplodeDamage = oSerialize.GetDouble(4);
		}
		/// <summary>
		/// Projectiles give no experience.
		/// </summary>
		public override long EXPValue
		{
			get
			{
				return 0;
			}
		}

		public double ImpactDamage
		{
			get{return m_nImpactDamage;}
			set{m_nImpactDamage = value;}
		}
		public double  ExplodeDamage
		{
			get{return m_nExplodeDamage;}
			set{m_nExplodeDamage = value;}
		}

	}

	/// <summary>
	/// Short-lived pellet that deals 2 damage on its first enemy contact and is removed on the tick
	/// after.
	/// </summary>
	public class ScatterProjectile : Entity
	{
		#region Members
		private Vector2 m_vSize = new Vector2(3, 3);
		/// <summary>
		/// Seconds after which Advance removes the pellet regardless of hits.
		/// </summary>
		const double m_cSECONDALIVE = 1.2;
		double m_nExplosionStartTime;
		bool m_bExploding;
		bool m_bHavePlayedExplodingSound = false;
		bool m_bHavePlayedLaunchSound = false;
		#endregion

		#region Constructors
		public ScatterProjectile()
		{
			this.RecoilsAfterCollision = false;
			this.MaxVelocity = 0;  
			this.EntityType = enumEntityType.Projectile;	
		}
		#endregion

		public override void Advance(Session oSession, double nElapsedTime)
		{
			if (m_bExploding && m_nExplosionStartTime == 0)
			{
				m_nExplosionStartTime = TotalElapsedTime;
			}
			if (m_bExploding && !m_bHavePlayedExplodingSound && !Globals.Inst().IAmTheServer)
			{
				m_bHavePlayedExplodingSound = true;
				Globals.PlaySound("Scatter_Explosion", Location );
			}
			if (!m_bHavePlayedLaunchSound && !Globals.Inst().IAmTheServer)
			{
				m_bHavePlayedLaunchSound = true;
				Globals.PlaySound("Scatter_Launch", Location );
			}
			// This removes through the global session rather than the oSession argument.
			if (TotalElapsedTime > m_cSECONDALIVE)
			{
				Globals.Inst().Session.RemoveEntity(this);
			}
			if (!m_bExploding)
			{
				base.Advance(oSession,nElapsedTime);
			}
			else
			{
				TimeSinceLastLiteSend += nElapsedTime;
				TotalElapsedTime      += nElapsedTime;
				TimeSinceLastCollision+= nElapsedTime;
				TimeSinceLastFullSend += nElapsedTime;
			}

			// Any projectile that has started exploding is removed on the same Advance call, so
			// the explosion branch of Render can only show for the frames drawn before that call.
			if (m_bExploding)
			{
				Globals.Inst().Session.RemoveEntity(this);
			}
		}
		
		public override  IxtaLia.DSSerialize Serialize(Session oSession)
		{
			IxtaLia.DSSerialize oReturn = new DSSerialize();
			oReturn.Set(0,base.Serialize(oSession));
			oReturn.Set(1,m_nExplosionStartTime);
			oReturn.Set(2,m_bExploding);
			return oReturn;
		}
		public override void DeSerialize(Session oSession, IxtaLia.DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_bExploding = oSerialize.GetBool(2);
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			string sSpriteName = "";
			LoadedTexture oTexture = null;
			System.Drawing.Rectangle oDestRect = System.Drawing.Rectangle.Empty;
			Vector2 vPosOnScreen = Vector2.Empty;
			if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor)
			{
				vPosOnScreen = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, Pos);
				if (m_bExploding && GetExplosionFrame() <= 19)
				{
					sSpriteName = "Scatter_Explo_" + GetExplosionFrame();
					oTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sSpriteName);
					oDestRect = new Rectangle((int)(vPosOnScreen.X - oTexture.Size.X / 2), (int)(vPosOnScreen.Y - oTexture.Size.Y / 2), (int)(oTexture.Size.X * oRenderSettings.ZoomLevel), (int)(oTexture.Size.Y * oRenderSettings.ZoomLevel));

					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D(sSpriteName, Rectangle.Empty, oDestRect, new Vector2(0, 0), 0, oRenderSettings.PercentTransparent, false,oRenderSettings.BaseDrawColor.ToArgb());
				}
				else
				{
					// The BaseDrawColor passed in picks a vertical offset: 25 pixels up for Blue,
					// 50 for Green, none otherwise.
					if ( oRenderSettings.BaseDrawColor == Color.Blue )
					{
						oDestRect = new Rectangle((int)(vPosOnScreen.X - m_vSize.X / 2), (int)(vPosOnScreen.Y - m_vSize.Y / 2 - 25), (int)(m_vSize.X * oRenderSettings.ZoomLevel), (int)(m_vSize.Y * oRenderSettings.ZoomLevel));
					}
					else if ( oRenderSettings.BaseDrawColor == Color.Green )
					{
						oDestRect = new Rectangle((int)(vPosOnScreen.X - m_vSize.X / 2), (int)(vPosOnScreen.Y - m_vSize.Y / 2 - 50), (int)(m_vSize.X * oRenderSettings.ZoomLevel), (int)(m_vSize.Y * oRenderSettings.ZoomLevel));						
					}
					else
					{
						oDestRect = new Rectangle((int)(vPosOnScreen.X - m_vSize.X / 2), (int)(vPosOnScreen.Y - m_vSize.Y / 2), (int)(m_vSize.X * oRenderSettings.ZoomLevel), (int)(m_vSize.Y * oRenderSettings.ZoomLevel));
					}
					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D("Scatter_Projectile", Rectangle.Empty, oDestRect, new Vector2(m_vSize.X / 2, m_vSize.Y / 2), Angle + Math.PI / 2, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
				}
			}

		}

		/// <summary>
		/// Returns true for every contact, own-owner ones included, but only damages and stops on
		/// the first contact with another owner's entity.
		/// </summary>
		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			if (!m_bExploding && oCollidedWith.OwnerSocketID != OwnerSocketID)
			{
				RecoilsAfterCollision = false;
				m_bExploding = true;
				m_nExplosionStartTime = TotalElapsedTime;
				oCollidedWith.DealDamage(oSession,this,2, oCollisionRegion);
				Vel = new Vector2(0, 0);
			}
			return true;
		}

		public override ArrayList GetRegions()
		{
			RegionCircle oReturn = null;
			ArrayList oReg = new ArrayList();
			if (m_bExploding)
			{
				// The radius doubles from 3 to 6 once exploding.
				oReturn = new RegionCircle(MostUpToDateLoc.Pos,m_vSize.Y * 2);
			}
			else
			{
				oReturn = new RegionCircle(MostUpToDateLoc.Pos,m_vSize.Y);
			}
				
			oReg.Add(oReturn);
			return oReg;
		}

		/// <summary>
		/// Full and lite network sends are both spaced 5 seconds apart, longer than the 1.2 second
		/// lifetime.
		/// </summary>
		public override double DelayBetweenFullSends()
		{
			return 5;
		}

		public override double DelayBetweenLiteSends()
		{
			return 5;
		}

		/// <summary>
		/// Always returns frame 0, so the explosion sprite drawn is always "Scatter_Explo_0".
		/// </summary>
		private int GetExplosionFrame()
		{
			int nReturn = 0;
			return nReturn;
		}

		public override long EXPValue
		{
			get
			{
				return 0;
			}
		}

	}

	/// <summary>
	/// Configurable projectile. Subclasses and callers set its texture, size, lifetime, damage
	/// range, acceleration and homing through the properties.
	/// </summary>
	public class Projectile : Entity
	{
		#region Members
		private Vector2 m_vSize = new Vector2(GraphicConstants.m_cGRID_WIDTH, 2 * GraphicConstants.m_cGRID_HEIGHT);
		bool  m_bHavePlayedLaunchSound = false;
		string m_sLaunchSoundKey = string.Empty;
		string m_sProjectileTexture = string.Empty;
		/// <summary>
		/// A value of zero or below disables time-based expiry in Advance.
		/// </summary>
		double m_nLifetimeInSeconds = 4.0;
		double m_nAcceleration;
		bool m_bHoming;
		bool m_bAutoTarget = true;
		/// <summary>
		/// Starts above the 1 second retarget interval, so the first homing tick picks a target at
		/// once.
		/// </summary>
		double m_nTimeSinceLastHomingUpdate = 10;
		Entity m_oHomingTarget;
		double m_nImpactDamageMin;
		double m_nImpactDamageMax;
		double m_nExplodingDamage;
		bool m_bExploding;
		double m_nExplosionStartTime;		
		string m_sExplosionSpriteName = string.Empty;
		/// <summary>
		/// 30 ms per explosion frame; with frames 0 to 9, the explosion lasts 0.3 s.
		/// </summary>
		double m_nTimePerFrame = 30.0 / 1000;

		#endregion

		#region Constructors
		public Projectile()
		{
			this.RecoilsAfterCollision = false;
			this.MaxVelocity = 0;  
			this.EntityType = enumEntityType.Projectile;	
		}
		#endregion

		public override void Advance(Session oSession, double nElapsedTime)
		{
			Entity oClosest = null;
			Zone oZone = null;
			double nPlannedAngle = 0;			
			try
			{ 
				// A missing zone key throws here and lands in the catch below, which skips the
				// rest of this tick.
				oZone = oSession.Zones[this.MostUpToDateLoc.ZoneID.ToString()];
				if (m_sLaunchSoundKey.Length > 0 && !Globals.Inst().IAmTheServer && !m_bHavePlayedLaunchSound)
				{
					m_bHavePlayedLaunchSound = true;
					Globals.PlaySound(m_sLaunchSoundKey, Location );
				}
				// The thrust direction defaults to the current facing and is replaced by the
				// bearing to the homing target when one is still present.
				nPlannedAngle = Angle;
				if (m_bHoming)
				{
					if (m_oHomingTarget != null)
					{
						// The target is dropped once its key is no longer in this zone's entity
						// table.
						if (oZone.Entitys.ContainsKey(m_oHomingTarget.PKey))
						{
							nPlannedAngle = DSMath.CalculateRadAngle(Pos.X, Pos.Y, m_oHomingTarget.Pos.X, m_oHomingTarget.Pos.Y);
						}
						else
						{
							m_oHomingTarget = null;
						}
					}
					m_nTimeSinceLastHomingUpdate += nElapsedTime;
					// Every second, AutoTarget replaces the target with the closest live enemy
					// ship, or clears it if none lies within 4000 units.
					if (m_bAutoTarget && m_nTimeSinceLastHomingUpdate > 1)
					{
						m_nTimeSinceLastHomingUpdate = 0;
						oClosest = FindClosestTarget(oSession);
						if (oClosest != null && IxtaLia.DSMisc.Distance(oClosest.Pos.X, oClosest.Pos.Y, Pos.X, Pos.Y) < 4000)
						{
							HomingTarget = oClosest;
						}
						else
						{
							HomingTarget = null;
						}
					}
				}
				if (m_nAcceleration != 0)
				{
					// Negative acceleration acts as braking. When one tick's braking exceeds the
					// current speed, velocity is zeroed rather than pushed backwards. At speed 5,
					// acceleration -100 and a 0.1 s tick, 10 > 5, so the projectile stops.
					if (m_nAcceleration < 0 && Vel.Length() < -m_nAcceleration * nElapsedTime)
					{
						Vel = new Vector2(0,0);
					}
					else
					{
						// Thrust is added along nPlannedAngle, so homing steers by accelerating
						// toward the target.
						this.Vel = new Vector2((float)(this.Vel.X + Math.Cos(nPlannedAngle) * m_nAcceleration * nElapsedTime),(float)( this.Vel.Y + Math.Sin(nPlannedAngle) * m_nAcceleration * nElapsedTime));
					}
				}
				// Expiry and the end of the explosion both mark the entity dead and remove it, but
				// base.Advance still runs for this tick.
				if (TotalElapsedTime > m_nLifetimeInSeconds  && m_nLifetimeInSeconds > 0)
				{
					this.IsDead = true;
					oSession.RemoveEntity(this);
				}
				else if (m_bExploding && GetExplosionFrame() > 9)
				{
					this.IsDead = true;
					oSession.RemoveEntity(this);
				}
				base.Advance (oSession,nElapsedTime);
			}
			catch (System.Exception oE)
			{
				DSMisc.ShowErrors(oE);
			}
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			string sSpriteName = string.Empty;
			double nRemap = 0;
			double nAngle = 0;
			LoadedTexture oTexture = null;
			System.Drawing.Rectangle oDestRect = System.Drawing.Rectangle.Empty;	
			Vector2 vPosOnScreen = Vector2.Empty;
			// Unlike the two standalone classes, this one is drawn in the AboveShip pass.
			if (oRenderSettings.RenderType == enumRenderType.AboveShip && oRenderSettings.InGameScreen != enumGameScreen.Editor)
			{			
				vPosOnScreen = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, Pos);
				if (m_bExploding && GetExplosionFrame() <= 9)
				{
					sSpriteName = m_sExplosionSpriteName + GetExplosionFrame();
					oTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture(sSpriteName);
					// The explosion sprite is drawn at twice its texture size and offset by the
					// full texture size.
					oDestRect = new Rectangle((int)(vPosOnScreen.X - oTexture.Size.X), (int)(vPosOnScreen.Y - oTexture.Size.Y), (int)(oTexture.Size.X * 2 * oRenderSettings.ZoomLevel), (int)(oTexture.Size.Y * 2 * oRenderSettings.ZoomLevel));

					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D(sSpriteName, Rectangle.Empty, oDestRect, new Vector2(0, 0), 0, oRenderSettings.PercentTransparent, false,oRenderSettings.BaseDrawColor.ToArgb());
				}
				else
				{
					oDestRect = new Rectangle((int)(vPosOnScreen.X - m_vSize.X / 2), (int)(vPosOnScreen.Y - m_vSize.Y / 2), (int)(m_vSize.X * oRenderSettings.ZoomLevel), (int)(m_vSize.Y * oRenderSettings.ZoomLevel));
					nAngle = DSMath.CalculateRadAngle(0, 0, Vel.X, Vel.Y);
					// The more transparent of the render setting and the entity's fade-out value
					// wins, so a fading projectile keeps fading.
					nRemap = DSMisc.Max(oRenderSettings.PercentTransparent, FadeoutTransparency());
					((DSGraphicsWrapper)(Globals.Inst().GameEngine)).RenderTexture2D(m_sProjectileTexture, Rectangle.Empty, oDestRect, new Vector2((float)oDestRect.Width / 2, (float)oDestRect.Height / 2), nAngle + Math.PI / 2, nRemap, false, oRenderSettings.BaseDrawColor.ToArgb());
				}
			}
		}
		private int GetExplosionFrame()
		{
			double nSecElapsed = TotalElapsedTime - m_nExplosionStartTime;
			int nReturn = (int)Math.Floor(nSecElapsed / m_nTimePerFrame);
			if (nReturn < 0)
				nReturn = 0;
			return nReturn;
		}

		/// <summary>
		/// Linear scan for the nearest ship that has another owner and is not dead. The null check
		/// lets the first match win even though the running minimum starts at zero.
		/// </summary>
		private Entity FindClosestTarget(Session oSession)
		{
			double nDistance = 0;
			double nClosestDistance = 0;
			Entity oClosest = null;
			foreach (Entity oEntity in oSession.GetEntitysInMyZone(this).Values)
			{
				nDistance = DSMath.Distance(Pos.X, Pos.Y, oEntity.Pos.X, oEntity.Pos.Y);
				if (oEntity.OwnerSocketID != this.OwnerSocketID && oEntity.EntityType == enumEntityType.Ship && !oEntity.IsDead)
				{
					if (nDistance < nClosestDistance || oClosest == null)
					{
						nClosestDistance = nDistance;
						oClosest = oEntity;
					}
				}
			}
			return oClosest;
		}

		/// <summary>
		/// Projectiles can be shot down: when this damage takes the entity from alive to dead, it
		/// removes itself from the session.
		/// </summary>
		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			bool bWasDead = IsDead;
			double nReturn = 0;
			nReturn = base.DealDamage (oSession, oEntityDealingDamage, nAmount, oDamageWhere);
			if (IsDead && !bWasDead)
			{
				oSession.RemoveEntity(this);
			}						   
			return nReturn;
		}

		public override ArrayList GetRegions()
		{
			RegionCircle oReturn = null;
			ArrayList oReg = new ArrayList();
			oReturn = new RegionCircle(MostUpToDateLoc.Pos,m_vSize.Y);
			oReg.Add(oReturn);
			return oReg;
		}

		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			double nDamage = 0;
			// Dead projectiles and same-owner contacts are ignored and return false.
			if (!IsDead && oCollidedWith.OwnerSocketID != OwnerSocketID)
			{
				Vel = new Vector2(0,0);
				// While exploding, damage is a per-second rate times the tick length, as in the
				// standalone plasma class.
				if (m_bExploding)
				{
					oCollidedWith.DealDamage(oSession,this,nElapsedTime * m_nExplodingDamage, oCollisionRegion);
				}
				else
				{
					// A positive ExplodingDamage turns the first hit into an explosion. Otherwise
					// the projectile deals its impact damage and is removed straight away. Both
					// paths roll the impact damage between ImpactDamageMin and ImpactDamageMax.
					if (m_nExplodingDamage > 0)
					{
						RecoilsAfterCollision = false;
						m_bExploding = true;
						m_nExplosionStartTime = TotalElapsedTime;
						nDamage = DSMisc.GetRnd(m_nImpactDamageMin, m_nImpactDamageMax);
						oCollidedWith.DealDamage(oSession,this, nDamage, oCollisionRegion);
					}
					else
					{
						nDamage = DSMisc.GetRnd(m_nImpactDamageMin, m_nImpactDamageMax);
						oCollidedWith.DealDamage(oSession,this, nDamage, oCollisionRegion);
						IsDead = true;
						oSession.RemoveEntity(this);
					}
				}
				return true;
			}
			return false;
		}
		public override  IxtaLia.DSSerialize Serialize(Session oSession)
		{
			IxtaLia.DSSerialize oReturn = new DSSerialize();
			// Slot order (0 base, 1 to 5 fields) must match DeSerialize.
			oReturn.Set(0,base.Serialize(oSession));
			oReturn.Set(1,m_nImpactDamageMin);
			oReturn.Set(2,m_nImpactDamageMax);
			oReturn.Set(3,m_nExplodingDamage);
			oReturn.Set(4,m_bExploding);
			oReturn.Set(5,m_nExplosionStartTime);
			return oReturn;
		}
		public override void DeSerialize(Session oSession, IxtaLia.DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_nImpactDamageMin = oSerialize.GetDouble(1);
			m_nImpactDamageMax = oSerialize.GetDouble(2);
			m_nExplodingDamage = oSerialize.GetDouble(3);	
			m_bExploding = oSerialize.GetBool(4);
			m_nExplosionStartTime = oSerialize.GetDouble(5);
		}
		public override long EXPValue
		{
			get
			{
				return 0;
			}
		}
		public string LaunchSoundKey
		{
			get{return m_sLaunchSoundKey;}
			set{m_sLaunchSoundKey = value;}
		}
		public bool Homing
		{
			get{return m_bHoming;}
			set{m_bHoming = value;}
		}
		public double Acceleration
		{
			get{return m_nAcceleration;}
			set{m_nAcceleration = value;}
		}
		public Entity HomingTarget
		{
			get{return m_oHomingTarget;}
			set{m_oHomingTarget = value;}
		}
		/// <summary>
		/// Size sets both the drawn rectangle and the collision radius.
		/// </summary>
		public Vector2 Size
		{
			get{return m_vSize;}
			set{m_vSize = value;}
		}
		public string ProjectileTexture
		{
			get{return m_sProjectileTexture;}
			set{m_sProjectileTexture = value;}
		}
		public double LifetimeInSeconds
		{
			get{return m_nLifetimeInSeconds;}
			set{m_nLifetimeInSeconds=value;}
		}
		public double ImpactDamageMin
		{
			get{return m_nImpactDamageMin;}
			set{m_nImpactDamageMin = value;}
		}
		public double ImpactDamageMax
		{
			get{return m_nImpactDamageMax;}
			set{m_nImpactDamageMax = value;}
		}
		public double ExplodingDamage
		{
			get{return m_nExplodingDamage;}
			set{m_nExplodingDamage = value;}
		}
		public bool AutoTarget
		{
			get{return m_bAutoTarget;}
			set{m_bAutoTarget = value;}
		}
	}


	/// <summary>
	/// Homing projectile that, on hitting a non-Loot, non-projectile enemy, sticks to it at a
	/// random offset and applies negative drag properties for 60 seconds.
	/// </summary>
	public class LimpitProjectile : Projectile
	{
		public LimpitProjectile()
		{
			// Accelerates at 150 up to MaxVelocity 150, lives 20 s unattached, and homes.
			this.Size = new Vector2(GraphicConstants.m_cGRID_WIDTH, GraphicConstants.m_cGRID_HEIGHT);
			this.LaunchSoundKey = "Vux_Limpit_Launch";
			this.ProjectileTexture = "Limpit_Projectile";
			this.RecoilsAfterCollision = false;
			this.Acceleration = 150;
			this.MaxVelocity = 150;
			this.LifetimeInSeconds = 20;
			this.Homing = true;
		}

		#region Members
		/// <summary>
		/// Time of attaching, in GameEngine.AppTime, not the entity's own elapsed time.
		/// </summary>
		double m_nTimeOfAttach;
		const double m_cATTACHTIME = 60;
		Entity m_oEntityAttachedTo;
		Vector2 m_vAttachLocation = Vector2.Empty;
		/// <summary>
		/// Starts above the 15 second threshold, so the first unattached Advance already looks up a
		/// ship.
		/// </summary>
		double m_nTimeSinceLastAIUpdate = 200;
		#endregion

		#region Methods

		public override void Render(RenderSettings oRenderSettings)
		{
			if (m_oEntityAttachedTo != null)
			{
				// While attached, the position is pinned each frame to the host's position plus
				// the stored offset, passed through the host's GetRotatedWorldPt. The offset turns
				// with the host, and the pinning happens before base.Render draws.
				this.Pos = m_oEntityAttachedTo.GetRotatedWorldPt(new Vector2(m_oEntityAttachedTo.Pos.X + m_vAttachLocation.X, m_oEntityAttachedTo.Pos.Y + m_vAttachLocation.Y));
			}
			base.Render(oRenderSettings);
		}


		public override void Advance(Session oSession, double nElapsedTime)
		{
			// Base movement, homing and lifetime checks run first; the attach handling comes
			// after.
			base.Advance(oSession, nElapsedTime);
			Zone oZone = null;
			oZone = oSession.Zones[this.MostUpToDateLoc.ZoneID.ToString()];
			if (m_oEntityAttachedTo == null)
			{
				m_nTimeSinceLastAIUpdate += nElapsedTime;
				if (m_nTimeSinceLastAIUpdate > 15)
				{
					HomingTarget = FindClosestShip(oSession);
				}
			}
			else
			{
				// If the host leaves the zone, the limpet goes with it.
				if (!oSession.GetEntitysInMyZone(this).ContainsKey(m_oEntityAttachedTo.PKey))
				{
					oSession.RemoveEntity(this);
				}
				else if (Globals.Inst().GameEngine.AppTime - m_nTimeOfAttach > m_cATTACHTIME)
				{
					this.StartFadeout(2.0);
				}
			}
		}
		/// <summary>
		/// Same scan as FindClosestTarget, except that dead ships are not filtered out here.
		/// </summary>
		private Entity FindClosestShip(Session oSession)
		{
			double nDistance = 0;
			double nClosestDistance = 0;
			Entity oClosest = null;
			foreach (Entity oEntity in oSession.GetEntitysInMyZone(this).Values)
			{
				nDistance = DSMath.Distance(Pos.X, Pos.Y, oEntity.Pos.X, oEntity.Pos.Y);
				if (oEntity.OwnerSocketID != this.OwnerSocketID && oEntity.EntityType == enumEntityType.Ship)
				{
					if (nDistance < nClosestDistance || oClosest == null)
					{
						nClosestDistance = nDistance;
						oClosest = oEntity;
					}
				}
			}
			return oClosest;
		}
		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime,RegionPoint oCollisionRegion)
		{
			int nIndex = 0;
			double nAngle = 0;
			double nDist = 0;

			RegionCircle oSearchpattern = null;
			ArrayList oRegions = null;
			if (m_oEntityAttachedTo == null  && oCollidedWith.OwnerSocketID != OwnerSocketID)
			{
				
				// Attaching to Loot or to another projectile is refused; the limpet is removed
				// instead.
				if (oCollidedWith.EntityType != enumEntityType.Loot && oCollidedWith.EntityType != enumEntityType.Projectile)
				{
					m_oEntityAttachedTo = oCollidedWith;
					m_nTimeOfAttach = Globals.Inst().GameEngine.AppTime;
					// A lifetime of zero disables base expiry, and homing and acceleration are
					// turned off so the pinned position is not disturbed.
					LifetimeInSeconds = 0;
					AngularMomentum = 0;
					Homing = false;
					Acceleration = 0;
					// Both drags are negative values that expire after the same 60 seconds as the
					// attachment.
					m_oEntityAttachedTo.AddTemporaryProperty(enumEntProperties.Movement_EtherialLinearDrag,-30, m_cATTACHTIME);
					m_oEntityAttachedTo.AddTemporaryProperty(enumEntProperties.Movement_EtherialAngularDrag, -2, m_cATTACHTIME);
					oRegions = m_oEntityAttachedTo.GetRegions();
					// The attach point is a random point inside one of the host's region circles,
					// chosen at random. For example, an angle of PI/2 and a distance of 10 give
					// the offset (0, 10).
					nIndex = DSMisc.GetRnd(0, oRegions.Count - 1);
					oSearchpattern = (RegionCircle)oRegions[nIndex];
					nAngle = DSMisc.GetRnd() * Math.PI * 2;
					nDist = DSMisc.GetRnd() * oSearchpattern.Radius;
					m_vAttachLocation = new Vector2((float)(Math.Cos(nAngle) * nDist),(float)( Math.Sin(nAngle) * nDist));
					// Once attached, the limpet no longer takes part in collisions; GetRegions
					// also returns an empty list.
					CollidesWithOtherEntitys = false;
					
					if (!Globals.Inst().IAmTheServer)
					{
						Globals.PlaySound("Vux_Limpit_Hit", Location );
					}
				}
				else
				{
					oSession.RemoveEntity(this);
				}
				
				return true;
			}			
			return false;
		}

		public override ArrayList GetRegions()
		{
			ArrayList oReg = new ArrayList();
			RegionCircle oReturn = null;
			if (m_oEntityAttachedTo == null)
			{
				oReturn = new RegionCircle(MostUpToDateLoc.Pos,Size.Y);
				oReg.Add(oReturn);
			}
			
			return oReg;
		}
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oReturn = new DSSerialize();
			oReturn.Set(0,base.Serialize (oSession));
			// Slot 1 holds the host's key only when attached; DeSerialize treats a missing slot as
			// not attached.
			if (m_oEntityAttachedTo != null)
			{
				oReturn.Set(1, m_oEntityAttachedTo.PKeyObject.Serialize());
			}
			return oReturn;
		}
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			object oAttached = null;
			DSNetPKey oPKey = null;
			Location oMostUp2Date = null;

			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			oMostUp2Date = this.MostUpToDateLoc;
			Zone oZone = oSession.Zones[oMostUp2Date.ZoneID.ToString()];
			oAttached = oSerialize.Get(1);//Can be null
			if (oAttached != null)
			{
				oPKey = new DSNetPKey(0,0);
				oPKey.DeSerialize((DSSerialize)oSerialize.Get(1));
				// The host is looked up by the key's string form. If it is not in the session, the
				// limpet is left with whatever GetEntity returns.
				m_oEntityAttachedTo = oSession.GetEntity(oPKey.ToString());
			}
		}

		#endregion
	}


	/// <summary>
	/// Plain fast shot with a 2 second lifetime. As constructed it has no homing, no acceleration
	/// and zero ExplodingDamage, so Collision removes it on its first hit.
	/// </summary>
	public class PlasmaPellitProjectile : Projectile
	{
		public PlasmaPellitProjectile()
		{
			this.Size = new Vector2(GraphicConstants.m_cGRID_WIDTH, GraphicConstants.m_cGRID_HEIGHT);
			this.LaunchSoundKey = "Spathi_Plasma_Launch";
			this.ProjectileTexture = "Spathi_Pellet_Projectile";
			this.RecoilsAfterCollision = false;	
			this.LifetimeInSeconds = 2;
		}
	}	
	/// <summary>
	/// Homing shot that retargets automatically, accelerates at 200 up to MaxVelocity 150, and
	/// lives 12 seconds.
	/// </summary>
	public class BUTTProjectile : Projectile
	{
		public BUTTProjectile()
		{
			this.Size = new Vector2(GraphicConstants.m_cGRID_WIDTH, GraphicConstants.m_cGRID_HEIGHT);
			this.LaunchSoundKey = "Spathi_BUTT_Launch";
			this.ProjectileTexture = "Spathi_BUTT_Projectile";
			this.RecoilsAfterCollision = false;	
			this.LifetimeInSeconds = 12;
			this.Homing = true;
			this.AutoTarget = true;
			this.Acceleration = 200;
			this.MaxVelocity = 150;
		}
	}	

}
