using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// A shield pool that absorbs incoming damage before armor does; it fills while energy is paid
	/// for and drains when it is not.
	/// </summary>
	public class EntrophyShield : Module
	{
		//***************************************************************************************		
		private const double m_cMINTIMEBETWEENENERGYCHECK     = 2.0;
		private double m_nShieldableDamageAmount              = 0;
		private bool m_bRenderingShield                       = false;
		private bool m_bEnergyBillPaid                        = false;
		private double m_nTimeSinceLastEnergyCheck            = m_cMINTIMEBETWEENENERGYCHECK;		
		//***************************************************************************************
		#region Constructor/Initialization
		public EntrophyShield()
			: base()
		{
			throw new Exception("Initializing module with wrong constructor.");
		}		
		//-----------------------------------------------------
		public EntrophyShield(ComplexEntity oParentEntity)
			: base()
		{
			this.ParentEntity         = oParentEntity;
			this.MGridWidth           = 1;
			this.MGridHeight          = 1;
			this.StructurePoints      = 10.0;
			this.MaxStructurePoints   = 10.0;
			this.PercentDamageRedux   = 0.0;
			this.FixedDamageRedux     = 0.0;
			this.Texture_Editor       = "EntrophyShield";
			this.Texture_Space	      = "";
		}
		#endregion
		//---------------------------------------------------
		#region Advance
		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance(oSession, nElapsedTime);

			m_nTimeSinceLastEnergyCheck += nElapsedTime;
			
			// After an unpaid tick the shield waits 2 s before it tries to bill energy again, so
			// with low energy it does not flicker every frame.
			if(this.ModuleIsAvailable() && base.ParentEntity != null 
				&& base.ParentEntity.GetEnergyAvailable() >= 5.0 * nElapsedTime
				&& (m_bEnergyBillPaid || m_nTimeSinceLastEnergyCheck >= m_cMINTIMEBETWEENENERGYCHECK))
			{
				m_nTimeSinceLastEnergyCheck  = 0.0;
				m_bEnergyBillPaid            = true;
				base.ParentEntity.TakeEnergy(5.0 * nElapsedTime);
				// The pool charges at 20 per second for 5 energy per second, capped by the current
				// structure.
				m_nShieldableDamageAmount   += nElapsedTime * 20.0;
				m_nShieldableDamageAmount    = DSMisc.Min(m_nShieldableDamageAmount, GetMaxShieldableDamageAmount());
			}
			else
			{
				m_bEnergyBillPaid            = false;
				// With no energy paid, the pool drains at the same 20 per second rate and never
				// drops below zero.
				m_nShieldableDamageAmount   -= nElapsedTime * 20.0;
				m_nShieldableDamageAmount    = DSMisc.Max(m_nShieldableDamageAmount, 0.0);
			}
		}
		//------------------------------------------------------------
		private double GetMaxShieldableDamageAmount()
		{
			// Example: 7 of 10 structure gives a cap of 140.
			return 200 * (this.StructurePoints / this.MaxStructurePoints);
		}
		#endregion
		#region Render
		public override void Render(RenderSettings oRenderSettings, Chassis oParentChassis)
		{
			Vector2 vPos               = Vector2.Empty;
			Rectangle oRect            = Rectangle.Empty;
			double nPerShieldRemains   = 0;

			// The parent is rendered again below, and it will render this module again, so
			// m_bRenderingShield stops the recursion.
			if (oRenderSettings.RenderType == enumRenderType.AboveShip 
				&& oRenderSettings.InGameScreen != enumGameScreen.Editor
				&& this.m_bEnergyBillPaid 
				&& this.ModuleIsAvailable() && !this.m_bRenderingShield)
			{
				m_bRenderingShield = true;
				 
				// The overlay is more opaque when the pool is fuller: 0.8 when empty, 0.15 when
				// full.
				nPerShieldRemains = 0.8 - 0.65 * (this.m_nShieldableDamageAmount / GetMaxShieldableDamageAmount());
				RenderSettings oShieldSettings = new RenderSettings(oRenderSettings.AreaToDrawAt, oRenderSettings.EntityToCenterOn, oRenderSettings.EntityOffset, 
					     												   oRenderSettings.ZoomLevel, enumRenderType.Topside, enumEditorObject.Modules, enumGameScreen.InSpace,
					                                                       nPerShieldRemains, Color.Blue);
				base.ParentEntity.Render(oShieldSettings);
				
				m_bRenderingShield = false;
			}
		}
		#endregion
		#region Armor Damage Redux/Properties
		public override double GetPreArmorDamageReduction(double nDamage)
		{
			double nLeftOverDamage = nDamage;

			if (this.m_bEnergyBillPaid && this.ModuleIsAvailable())
			{
				// Damage larger than the pool breaks the shield, and the overflow also damages the
				// shield module itself; the overflow is returned so it still reaches the armor.
				if (nLeftOverDamage > this.m_nShieldableDamageAmount)
				{
					nLeftOverDamage           -= m_nShieldableDamageAmount;
					this.m_bEnergyBillPaid     = false;
					this.m_nShieldableDamageAmount = 0;
					this.DealDamage(nLeftOverDamage, null);
				}
				else
				{
					this.m_nShieldableDamageAmount    -= nLeftOverDamage;
					nLeftOverDamage                    = 0;
				}
			}
			return(nLeftOverDamage);
		}		
		//---------------------------------------------------
		public override void Assign()
		{
			m_nShieldableDamageAmount        = 0;
			m_bRenderingShield               = false;
			m_bEnergyBillPaid                = false;
			m_nTimeSinceLastEnergyCheck      = m_cMINTIMEBETWEENENERGYCHECK;
		}
		#endregion
		#region Module Grid
		//------------------------------------------------------------------------------------------
		public override bool MGridIsInUse(int nXOffset, int nYOffset)
		{
			if (nXOffset == 0 && nYOffset == 0)
			{
				return true;
			}
			return false;
		}
		//------------------------------------------------------------------------------------------
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			if (MGridIsInUse(nXOffset, nYOffset))
			{
				return(enumModuleType.ShieldGen);
			}
			return(enumModuleType.CantBeUsed);			
		}
		#endregion
		//---------------------------------------------------
		#region Properties
		public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
		{
			double nVal = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
			double nLocalVal        = 0;

			if (nPropertyToGet == enumEntProperties.Shield_Current && this.ModuleIsAvailable())
			{
				nLocalVal = m_nShieldableDamageAmount;
			}
			else if (nPropertyToGet == enumEntProperties.Shield_Max && this.ModuleIsAvailable())
			{
				nLocalVal = GetMaxShieldableDamageAmount();
			}
			return(nVal + nLocalVal);
		}
		//---------------------------------------------------
		public override enumModuleType ModuleType
		{
			get { return(enumModuleType.ShieldGen); }
		}
		#endregion
		#region De/Serialization
		//---------------------------------------------------
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, m_bEnergyBillPaid);
			oSerialize.Set(2, m_nShieldableDamageAmount);
			return oSerialize;
		}
		//---------------------------------------------------
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			// Fields at keys 1 and 2 are read before the base state at key 0, the reverse of the
			// order Serialize writes them.
			this.m_bEnergyBillPaid	          = oSerialize.GetBool(1);
			this.m_nShieldableDamageAmount    = oSerialize.GetDouble(2);
			base.DeSerialize(oSession, (DSSerialize) oSerialize.Get(0));
		}
		#endregion
	} // End Class
} // End Namespace
