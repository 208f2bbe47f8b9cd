using System;
using System.Collections;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Limpet launcher whose recharge time and shot cost are rolled per item level and then
	/// stretched by damage and chassis modifiers.
	/// </summary>
	public class LimpitLauncher : Module
	{
		//***************************************************************************************		
		private bool m_bFiring                      = false;
		private double m_nTimeSinceLastShot         = 30.0;
		private double m_nRechargeTime              = 2.5;
		private double m_nECostPerShot              = 5;
		//***************************************************************************************
		#region Constructor/Initialization
		public LimpitLauncher()
			: base()
		{
			throw new Exception("Initializing module with wrong constructor.");
		}		
		//-----------------------------------------------------
		public LimpitLauncher(ComplexEntity oParentEntity)
			: base()
		{
			this.ParentEntity       = oParentEntity;
			this.MGridWidth         = 2;
			this.MGridHeight        = 2;
			this.StructurePoints    = 10.0;
			this.MaxStructurePoints = 10.0;
			this.PercentDamageRedux = 0.0;
			this.FixedDamageRedux   = 0.0;
			this.Texture_Editor     = "Limpit_Launcher";
		}
		#endregion
		//------------------------------------------------------------------
		public override void CreatedAsNewItem()
		{
			base.CreatedAsNewItem();

			//-- Randomise

			if (base.ItemLevel == enumItemLevel.Normal)
			{
				// Normal recharge is 0.3 to 0.7 s and cost 15 to 25; the higher levels recharge
				// faster but cost more.
				this.m_nRechargeTime      = (DSMisc.GetRnd() * 0.4 - 0.2 + 0.5);
				this.m_nECostPerShot      = (DSMisc.GetRnd() * 10.0 - 5.0 + 20.0);
			}
			else if (base.ItemLevel == enumItemLevel.Advanced)
			{
				this.m_nRechargeTime      = (DSMisc.GetRnd() * 0.4 - 0.2 + 0.3);
				this.m_nECostPerShot      = (DSMisc.GetRnd() * 20.0 - 10.0 + 60.0);
			}
			else if (base.ItemLevel == enumItemLevel.Expert)
			{
				this.m_nRechargeTime      = Math.Max(0.0, (DSMisc.GetRnd() * 0.4 - 0.2 + 0.1));
				this.m_nECostPerShot      = (DSMisc.GetRnd() * 50.0 - 25.0 + 120.0);
			}
		}
		//---------------------------------------------------
		public override ArrayList GetHoverRenderText()
		{
			ArrayList vRetArray = base.GetHoverRenderText();
			vRetArray.Add("Damage: N/A");
			// The base recharge is shown in brackets when damage or modifiers change the effective
			// value.
			if (this.TimeBetweenShots() != this.m_nRechargeTime)
			{
				vRetArray.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " (" + m_nRechargeTime.ToString("0.0") + ") seconds");
			}
			else
			{
				vRetArray.Add("Fires every " + this.TimeBetweenShots().ToString("0.0") + " seconds");
			}
			vRetArray.Add("Costs " + m_nECostPerShot.ToString("0.0") + " per shot");
			return vRetArray;
		}
		//---------------------------------------------------
		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance(oSession, nElapsedTime);

			if (this.StructurePoints > 0)
			{
				this.m_nTimeSinceLastShot += nElapsedTime;
				if (this.m_bFiring && this.m_nTimeSinceLastShot > TimeBetweenShots())
				{
					Fire(oSession);
				}
			}
		}
		//---------------------------------------------------
		public void Fire(Session oSession)
		{
			double nProjVel                 = 0;
			Zone oZone                      = null;
			Vector2 vUpperLeftWorld         = Vector2.Empty;
			Vector2 vPosGridLocal           = Vector2.Empty;
			Vector2 vPosWorld               = Vector2.Empty;
			LimpitProjectile oProj          = new LimpitProjectile();

			if (this.ModuleIsAvailable() && this.CanLaunchProjectile() && this.m_nTimeSinceLastShot > TimeBetweenShots())
			{
				if (base.ParentEntity.GetEnergyAvailable() > this.m_nECostPerShot)
				{
					oZone = oSession.Zones[this.ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
					base.ParentEntity.TakeEnergy(this.m_nECostPerShot);					
					vUpperLeftWorld  = GetUpperLeftCornerWorldPt();
					// Spawns at the top-center of the footprint and, unlike the scatter launcher,
					// not one cell down.
					vPosGridLocal = new Vector2((float)(vUpperLeftWorld.X + base.MGridWidth / 2.0 * GraphicConstants.m_cGRID_WIDTH), (float)vUpperLeftWorld.Y);
					vPosWorld = base.ParentEntity.GetRotatedWorldPt(vPosGridLocal);
					oProj.Angle = (base.ParentEntity.Angle - Math.PI / 2.0);
					// The projectile speed is zero, so the limpet keeps only the ship's velocity.
					oProj.Vel = new Vector2((float) (Math.Cos(oProj.Angle) * nProjVel + (double)base.ParentEntity.Vel.X), (float)(Math.Sin(oProj.Angle) * nProjVel + (double)base.ParentEntity.Vel.Y));
					oProj.Pos = vPosWorld;
					oProj.Location.ZoneID = this.ParentEntity.Location.ZoneID;
					oProj.OwnerSocketID = this.ParentEntity.OwnerSocketID;
					this.m_nTimeSinceLastShot = 0.0;
					oZone.AddEntity(oSession, oProj, true);
				}
				else
				{
					if (!Globals.Inst().IAmTheServer && this.ParentEntity.OwnerSocketID != -1)
					{
						Globals.PlaySound("NoEnergy", this.ParentEntity.Location);
					}
				}
			}
		}
		//-------------------------------------------------
		private double TimeBetweenShots()
		{
			double nTime = 0;

			// The module recharge plus the chassis recharge are summed, then scaled by 1 plus the
			// combined percent modifiers.
			nTime = GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
			double nRechargeMult = 1.0 + GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);
			if (this.Chassis != null)
			{
				nTime += this.Chassis.GetPropertyTotal(enumEntProperties.Weapon_SecondsToRecharge, false);
				nRechargeMult += this.Chassis.GetPropertyTotal(enumEntProperties.SpecialTraits_Wpn_RechargeRate_Prcnt, false);
			}
			nTime *= nRechargeMult;
			return(nTime);
		} // End Calcluate Time Between Shots
		//---------------------------------------------------
		#region Key
		public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
		{
			base.KeyProcess(oSession, oKey, bPressed);

			if (oKey == Key.Space && Globals.Inst().OurShip != null && Globals.Inst().OurShip.PKey == this.ParentEntity.PKey)
			{
				if (bPressed)
				{
					// A key press fires at once, and holding the key keeps firing from Advance.
					this.Fire(oSession);
				}
				this.m_bFiring = bPressed;
			}
		}
		#endregion
		#region Module Grid
		//------------------------------------------------------------------------------------------
		public override bool MGridIsInUse(int nXOffset, int nYOffset)
		{
			if ((nXOffset >= 0 && nXOffset <= 1) && nYOffset <= 0 && nYOffset >= -1)
			{
				return true;
			}
			return false;
		}
		//------------------------------------------------------------------
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			if (MGridIsInUse(nXOffset, nYOffset))
			{
				return enumModuleType.Weapon;
			}
			return enumModuleType.CantBeUsed;
		}
		#endregion
		//---------------------------------------------------
		#region Properties
		public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
		{
			double nVal = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);

			double nLocalVal        = 0;

			if (nPropertyToGet == enumEntProperties.Weapon_SecondsToRecharge)
			{
				// Damage adds up to 15 s; example: base 0.5 at 8 of 10 structure gives 3.5 s.
				nLocalVal    = this.m_nRechargeTime + 15.0 * (1.0 - this.StructurePoints / this.MaxStructurePoints);
			}
			return(nVal + nLocalVal);
		}
		#endregion
		#region De/Serialization
		//---------------------------------------------------
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, m_nRechargeTime);
			oSerialize.Set(2, m_nECostPerShot);

			return oSerialize;
		}
		//---------------------------------------------------
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize) oSerialize.Get(0));
			this.m_nRechargeTime	            = oSerialize.GetDouble(1);
			this.m_nECostPerShot                = oSerialize.GetDouble(2);
		}
		#endregion
		#region Properties
		public bool Firing
		{
			get { return(m_bFiring); }
			set { this.m_bFiring = value; }
		}
		public override enumModuleType ModuleType
		{
			get { return(enumModuleType.Weapon); }
		}
		public override string Name
		{
			get
			{
				string sName = "";
				if (base.ItemLevel == enumItemLevel.Normal)
				{
					sName = "Limpit Launcher";
				}
				else if (base.ItemLevel == enumItemLevel.Advanced)
				{
					sName = "Adv. Limpit Launcher";
				}
				else if (base.ItemLevel == enumItemLevel.Expert)
				{
					sName = "Limpit Spawner";
				}
				return(sName);
			}
		}
		#endregion
	} // End Class
} // End Namespace
