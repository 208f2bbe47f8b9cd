using System;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Point-defense turret: it deploys, turns toward the nearest enemy projectile and fires plasma
	/// at it; range, turn speed and fire rate all fall as structure drops.
	/// </summary>
	public class PointDefensePlasma : Module
	{
		//***************************************************************************************		
		private const double m_cANGLECHANGERATE          = 0.10; 
		private double m_nPercDeployed                   = 0;
		private double m_nTurrentAngle                   = 0;
		private const double m_cENERGYTOFIRE             = 1.0; 
		private const double m_cMAXFIRERANGE             = 1000.0; 
		private Entity m_oCurrentTarget					 = null;
		private double m_nTimeSinceLastEntityCheck       = 0;
		private const double m_cTIMEBETWEENSHOTS         = 1.0;
		private double m_nTimeSinceLastShot              = 30.0;
		//***************************************************************************************
		#region Constructor/Initialization
		public PointDefensePlasma()
			: base()
		{
			throw new Exception("Initializing module with wrong constructor.");
		}		
		//-----------------------------------------------------
		public PointDefensePlasma(ComplexEntity oParentEntity)
			: base()
		{
			this.ParentEntity         = oParentEntity;
			this.MGridWidth           = 3;
			this.MGridHeight          = 3;
			this.StructurePoints      = 10.0;
			this.MaxStructurePoints   = 10.0;
			this.PercentDamageRedux   = 0.0;
			this.FixedDamageRedux     = 0.0;
			this.Texture_Editor       = "PointDefensePlasma_Launcher_Editor";
			this.Texture_Space	      = "";
		}
		#endregion
		//---------------------------------------------------
		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance(oSession, nElapsedTime);

			if (this.ModuleIsAvailable())
			{
				this.m_nTimeSinceLastEntityCheck += nElapsedTime;
				this.m_nTimeSinceLastShot        += nElapsedTime;
				// The target is rescanned only every 2 s; between scans the cached entity is kept.
				if (m_nTimeSinceLastEntityCheck > 2.0)
				{
					m_nTimeSinceLastEntityCheck  = 0;
					m_oCurrentTarget             = LookForTarget(oSession);
				}
				AdvanceTurrent(oSession, m_oCurrentTarget, nElapsedTime);
			}
		}
		//-----------------------------------------------------
		private Entity LookForTarget(Session oSession)
		{
			Zone oZone                       = null;
			double nDist                     = 0.0;
			double nSmallestDist             = 0.0;
			double nMaxFireRange			 = 0.0;
			Entity oEnt                      = null;
			Entity oBestTarget               = null;
			Vector2 vSrcPt                   = Vector2.Empty;

			if (this.ModuleIsAvailable())
			{
				oZone    = oSession.Zones[this.ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
				vSrcPt   = GetRotatedCenterWorldPt();

				foreach(Entity oCheckEnt in oZone.Entitys.Values)
				{
					nDist        = DSMath.Distance(oCheckEnt.Pos, vSrcPt);
					nMaxFireRange   = GetMaxFireRange();
					// Only visible, in-play projectiles from another owner within the current
					// range count, and the nearest one wins.
					if (oCheckEnt.EntityType == enumEntityType.Projectile
						&& oCheckEnt.OwnerSocketID != this.ParentEntity.OwnerSocketID
						&& oCheckEnt.IsVisible 
						&& oCheckEnt.IsInPlay
						&& nDist < nMaxFireRange)
					{
						if (oBestTarget == null || nDist < nSmallestDist)
						{
							nSmallestDist   = nDist;
							oBestTarget     = oCheckEnt;
						}
					}
				}

				if (oBestTarget != null)
				{
					oEnt = oBestTarget;
				}
			}
			return(oEnt);
		}
		//-----------------------------------------------------
		private void AdvanceTurrent(Session oSession, Entity oTarget, double nElapsedTime)
		{
			double nShipAngle           = 0.0; 
			double nDeployRate          = 1.5;
			double nDestAngle           = 0.0;
			Vector2 vSrcPt              = Vector2.Empty;

			if (oTarget == null)
			{
				if (m_nPercDeployed > 0)
				{
					// With no target the turret retracts at 1.5 per second, so a full retract
					// takes about 0.67 s.
					m_nPercDeployed         = DSMisc.Max(0, m_nPercDeployed - nElapsedTime * nDeployRate);
				}
			}
			else
			{
				//-- Figure out the destination angle 
				vSrcPt                  = GetRotatedCenterWorldPt();
				nShipAngle              = this.ParentEntity.Angle; 
				nDestAngle              = DSMath.CalculateRadAngle((double)vSrcPt.X, (double) vSrcPt.Y, (double)oTarget.Pos.X, (double)oTarget.Pos.Y);
				// The world angle is turned into an angle relative to the ship's heading.
				nDestAngle             += nShipAngle - Math.PI / 2.0;

				//-- Deploy
				if (m_nPercDeployed < 1)
				{
					// The turret only rotates once fully deployed, and it only fires at exactly 1.
					m_nPercDeployed       = DSMisc.Min(1, m_nPercDeployed + nElapsedTime * nDeployRate);
				}
				else
				{
					//-- Shift the turrent angle towards our angle.
					m_nTurrentAngle    = DSMath.MoveRadAngleTwordsRadAngle(m_nTurrentAngle, GetAngleChangeRate(), nDestAngle);
				}

				//-- Fire
				//   The angular diff must be < .05
				if (m_nPercDeployed == 1 && base.ParentEntity.GetEnergyAvailable() > m_cENERGYTOFIRE
					&& m_nTimeSinceLastShot > TimeBetweenShots()
					&& DSMath.AngleRadDiff(nDestAngle, m_nTurrentAngle) < .05)
				{
					Fire(oSession);
				}
			}
		}
		//-----------------------------------------------------
		private void Fire(Session oSession)
		{
			double nProjVel                 = 500;
			Zone oZone                      = null;
			Vector2 vSrcPt                  = Vector2.Empty;
			UrquanPlasmaProjectile Proj     = new UrquanPlasmaProjectile();

			if (this.ModuleIsAvailable() && m_nTimeSinceLastShot > TimeBetweenShots()
				&& base.ParentEntity.GetEnergyAvailable() > m_cENERGYTOFIRE)
			{
				oZone = oSession.Zones[this.ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
				// Energy and the shot timer are checked on every peer, but the projectile is
				// spawned only by the owning socket, and AddEntity is passed true.
				base.ParentEntity.TakeEnergy(m_cENERGYTOFIRE);
				this.m_nTimeSinceLastShot = 0;
				if (Globals.Inst().GameEngine.DirectPlay.Me.SocketID == this.ParentEntity.OwnerSocketID)
				{
					vSrcPt                 = GetRotatedCenterWorldPt();
					double nOurAngle       = -this.ParentEntity.Angle + Math.PI / 2.0;
					Proj.Angle             = -(nOurAngle + this.m_nTurrentAngle);
					Proj.Vel               = new Vector2((float) (Math.Cos(Proj.Angle) * nProjVel + (double)base.ParentEntity.Vel.X), (float)(Math.Sin(Proj.Angle) * -nProjVel + (double)base.ParentEntity.Vel.Y));
					Proj.Pos               = vSrcPt;
					Proj.OwnerSocketID     = this.ParentEntity.OwnerSocketID;
					Proj.ImpactDamage      = 1;
					Proj.ExplodeDamage     = 0;
					this.m_nTimeSinceLastShot = 0;
					oZone.AddEntity(oSession, Proj, true);
				}
			}
		}
		//-------------------------------------------------------------
		private double GetMaxFireRange()
		{
			return(m_cMAXFIRERANGE * (this.StructurePoints / this.MaxStructurePoints));
		}
		//-------------------------------------------------------------
		private double GetAngleChangeRate()
		{
			return(m_cANGLECHANGERATE * (this.StructurePoints / this.MaxStructurePoints));
		}
		//-------------------------------------------------------------
		private double TimeBetweenShots()
		{
			// Example: at 5 of 10 structure shots come every 1 + 7.5 = 8.5 s.
			return(m_cTIMEBETWEENSHOTS + 15.0 * (1.0 - this.StructurePoints / this.MaxStructurePoints));
		}
		//---------------------------------------------------
		public override void Assign()
		{
			this.m_nPercDeployed    = 0;
		}
		//---------------------------------------------------
		public override void UnAssign()
		{
			this.m_nPercDeployed    = 0;
		}
		//---------------------------------------------------
		public override void Render(RenderSettings oRenderSettings, Chassis oParentChassis)
		{
			string sTexture = "";
			double nAngle   = this.ParentEntity.Angle;

			if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor)
			{
				sTexture    = this.GetTextureToUse(oRenderSettings);
				this.RenderModule3D(sTexture, oRenderSettings, nAngle - this.m_nTurrentAngle);
			}
		}
		//-----------------------------------------------------
		private string GetTextureToUse(RenderSettings oRenderSettings)
		{
			string sTexture        = "";
			if (this.m_nPercDeployed >= 1)
			{
				// Every structure band uses the same fully deployed texture.
				if ((this.StructurePoints / this.MaxStructurePoints) < 0)
				{
					sTexture    = "PointDefensePlasma_Launcher_9";
				}
				else if ((this.StructurePoints / this.MaxStructurePoints) < 0.5)
				{
					sTexture    = "PointDefensePlasma_Launcher_9";
				}
				else
				{
					sTexture    = "PointDefensePlasma_Launcher_9";
				}
			}
			else
			{
				// Example: 0.56 deployed gives frame 5, so frames run from 0 to 9.
				int nPerc      = (int)(this.m_nPercDeployed / 10.0 * 100.0);
				sTexture       = "PointDefensePlasma_Launcher_" + nPerc.ToString();
			}
			return(sTexture);
		} 
		#region Module Grid
		//------------------------------------------------------------------------------------------
		public override bool MGridIsInUse(int nXOffset, int nYOffset)
		{
			if (((nXOffset == 1 && nYOffset == 0) 
				|| ((nXOffset >= 0 && nXOffset <= 3) && nYOffset == -1)
				|| (nXOffset == 1 && nYOffset == -2)))
			{
				return true;
			}
			return false;
		}
		//------------------------------------------------------------------------------------------
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			if ((nXOffset == 1 && nYOffset == 0) 
				|| ((nXOffset >= 0 && nXOffset <= 3) && nYOffset == -1)
				|| (nXOffset == 1 && nYOffset == -2))
			{
				return enumModuleType.Weapon;
			}
			return enumModuleType.CantBeUsed;
		}
		#endregion
		#region Properties
		public override enumModuleType ModuleType
		{
			get { return(enumModuleType.Weapon); }
		}
		#endregion 
	} // End Class
} // End Namespace
