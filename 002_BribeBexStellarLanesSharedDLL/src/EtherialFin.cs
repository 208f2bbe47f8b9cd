using System;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// A fin that bends the velocity toward the ship's heading each frame, costing energy per
	/// second.
	/// </summary>
	public class EtherialFin : Module
	{
		//***************************************************************************************		
		private const double m_cDRAG_VEL	     = 80.0;
		private const double m_cDRAG_ANGULARVEL	 = 0.0;
	    private const double m_cTURN_VEL	     = 1500;
		private const double m_cENERGYPERSECOND  = 1.0;
		//***************************************************************************************
		#region Constructor/Initialization
		public EtherialFin()
			: base()
		{
			throw new Exception("Initializing module with wrong constructor.");
		}		
		//-----------------------------------------------------
		public EtherialFin(ComplexEntity oParentEntity)
			: base()
		{
			this.ParentEntity         = oParentEntity;
			this.MGridWidth           = 1;
			this.MGridHeight          = 2;
			this.StructurePoints      = 10.0;
			this.MaxStructurePoints   = 10.0;
			this.PercentDamageRedux   = 0.0;
			this.FixedDamageRedux     = 0.0;
			this.Texture_Editor       = "EtherialFin";
			this.Texture_Space	      = "";
		}
		#endregion
		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance(oSession, nElapsedTime);
			if (this.ModuleIsAvailable() 
				&& base.ParentEntity.GetEnergyAvailable() > m_cENERGYPERSECOND * nElapsedTime)
			{
				base.ParentEntity.TakeEnergy(m_cENERGYPERSECOND * nElapsedTime);				
				// Both the predicted location and, when present, the server location get the same
				// drag, so prediction and authority stay in step.
				this.ParentEntity.Location = ApplyEtherialDrag(nElapsedTime, this.ParentEntity.Location);
				if (this.ParentEntity.ServerLocation != null)
				{
					this.ParentEntity.ServerLocation = ApplyEtherialDrag(nElapsedTime, this.ParentEntity.ServerLocation);
				}
			}
		}
		//-------------------------------------------------------------------
		private double GetVelTurnAmount()
		{
			return(m_cTURN_VEL * ((this.StructurePoints / this.MaxStructurePoints)));
		}
		//-------------------------------------------------------------------
		private Location ApplyEtherialDrag(double nElapsedTime, Location oMotion)
		{			
			Location oMove      = new Location(oMotion);
			double nTurnAmt     = 0;
			double nMotionAngle = 0;

			nMotionAngle           = DSMath.CalculateRadAngle(0, 0, (double)oMove.Vel.X, (double)oMove.Vel.Y);
			Vector2 vMotionLength  = oMove.Vel;
			if (vMotionLength.Length() > 0)
			{
				// The turned fraction is the turn speed times the time step over the speed,
				// clamped to [0,1]; at full structure, speed 300 and dt 0.1 it is 0.5.
				nTurnAmt               = (this.GetVelTurnAmount() * nElapsedTime) / oMove.Vel.Length();
				nTurnAmt               = DSMisc.Min(1.0, nTurnAmt);
				nTurnAmt               = DSMisc.Max(0.0, nTurnAmt);	
				// The result blends the heading direction and the current direction at the same
				// speed, so only the direction changes, not the magnitude.
				oMove.Vel              = new Vector2((float)( -Math.Cos(oMove.Angle + Math.PI / 2.0) * nTurnAmt * oMove.Vel.Length() 
											   + Math.Cos(nMotionAngle) * (1.0 - nTurnAmt) * oMove.Vel.Length()), 
											 (float)(-Math.Sin(oMove.Angle + Math.PI / 2.0) * nTurnAmt * oMove.Vel.Length() 
											   + Math.Sin(nMotionAngle) * (1.0 - nTurnAmt) * oMove.Vel.Length()));
			}
			return(oMove);
		}
		//---------------------------------------------------
		#region Properties
		public override double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
		{
			double nVal = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
			double nLocalVal        = 0;

			if (nPropertyToGet == enumEntProperties.Movement_EtherialLinearDrag)
			{
				nLocalVal    = m_cDRAG_VEL;
			}

			return(nVal + nLocalVal);
		}
		#region Module Grid
		//------------------------------------------------------------------------------------------
		public override bool MGridIsInUse(int nXOffset, int nYOffset)
		{
			if((nXOffset == 0 && nYOffset == 0)
				|| (nXOffset == 0 && nYOffset == -1))
			{
				return true;
			}
			return false;
		}
		//------------------------------------------------------------------------------------------
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			if((nXOffset == 0 && nYOffset == 0)
				|| (nXOffset == 0 && nYOffset == -1))
			{
				return enumModuleType.Engine;
			}
			return enumModuleType.CantBeUsed;
		}
		#endregion
		//---------------------------------------------------
		public override enumModuleType ModuleType
		{
			get { return(enumModuleType.Engine); }
		}
		#endregion
	} // End Class
} // End Namespace
