using System;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Spread-shot weapon: each fire spends one energy charge and spawns two projectiles at random
	/// angles, and the random seed is sent to other peers so they spawn the same spread.
	/// </summary>
	public class ScatterLauncher : Module
	{
		//***************************************************************************************		
		private const int m_cSHOTSPERFIRE         = 2;
		private const long m_cMESSAGE_FIREID      = 0;
		private bool m_bFiring                    = false;
		private double m_nTimeSinceLastShot       = 30.0;
		private const double m_cENERGYTOFIRE      = 1.0;
		private int m_nNextSeedNumber             = 1;
		//***************************************************************************************
		#region Constructor/Initialization
		public ScatterLauncher()
			: base()
		{
			// Every module needs a parent entity, so the parameterless constructor always throws.
			throw new Exception("Initializing module with wrong constructor.");
		}		
		//-----------------------------------------------------
		public ScatterLauncher(ComplexEntity oParentEntity)
			: base()
		{
			this.ParentEntity         = oParentEntity;
			this.MGridWidth           = 1;
			this.MGridHeight          = 2;
			this.StructurePoints      = 10.0;
			this.MaxStructurePoints   = 10.0;
			this.PercentDamageRedux   = 0.0;
			this.FixedDamageRedux     = 0.0;
			this.Texture_Editor       = "ScatterLauncher";
			this.Texture_Space	      = "ScatterLauncher";
		}
		#endregion
		//---------------------------------------------------
		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance(oSession, nElapsedTime);

			if (this.StructurePoints > 0)
			{
				this.m_nTimeSinceLastShot += nElapsedTime;
				if (this.m_bFiring)
				{
					Fire(oSession);
				}
			}
		}
		//---------------------------------------------------
		private void Fire(Session oSession)
		{
			double nProjVel          = 200;
			Vector2 vUpperLeftWorld  = Vector2.Empty;
			Vector2 vPosGridLocal    = Vector2.Empty;
			Vector2 vPosWorld        = Vector2.Empty;
			Zone oZone               = null;
			ScatterProjectile oProj  = null;
			string sSeedNumbers      = "";
			// The seed is the shot counter, so peers that apply the same seed number get identical
			// angles from Random.
			Random rnd               = new Random(this.m_nNextSeedNumber);
			this.m_nNextSeedNumber++;

			// The fire delay grows as structure drops, so a damaged launcher fires more slowly.
			if (!this.ParentEntity.IsDead && this.StructurePoints > 0 && this.m_nTimeSinceLastShot > TimeBetweenShots())
			{
				// The zone is looked up by the most recent location's zone ID, turned into a
				// string key.
				oZone = oSession.Zones[this.ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
				
				if (base.ParentEntity.GetEnergyAvailable() > m_cENERGYTOFIRE)
				{	
					base.ParentEntity.TakeEnergy(m_cENERGYTOFIRE);
					
					for(int i = 0; i < ScatterLauncher.m_cSHOTSPERFIRE; i++)
					{
						oProj = new ScatterProjectile();

						vUpperLeftWorld  = GetUpperLeftCornerWorldPt();
						vPosGridLocal = new Vector2((float)(vUpperLeftWorld.X + base.MGridWidth / 2.0 * GraphicConstants.m_cGRID_WIDTH), (vUpperLeftWorld.Y + GraphicConstants.m_cGRID_HEIGHT));
						vPosWorld = base.ParentEntity.GetRotatedWorldPt(vPosGridLocal);
						// The spread is the heading minus a quarter turn plus a random offset in
						// [-1, 1) radians, about ±57 degrees.
						oProj.Angle = (base.ParentEntity.Angle - Math.PI / 2.0) + (rnd.NextDouble() * 2.0 - 1.0);
						// The Y term uses -nProjVel because screen Y grows downward, and the
						// ship's velocity is added so shots inherit its motion.
						oProj.Vel = new Vector2((float) (Math.Cos(oProj.Angle) * nProjVel + (double)base.ParentEntity.Vel.X), (float)(Math.Sin(oProj.Angle) * -nProjVel + (double)base.ParentEntity.Vel.Y));
						oProj.Pos = vPosWorld;
						oProj.Location.ZoneID = this.ParentEntity.Location.ZoneID;
						oProj.OwnerSocketID = this.ParentEntity.OwnerSocketID;
						this.m_nTimeSinceLastShot = 0.0;
						oZone.AddEntity(oSession, oProj, false);
					}

					// The counter has already moved past this shot, so the seed that was just used
					// is the counter minus one.
					sSeedNumbers = ((this.m_nNextSeedNumber - 1).ToString());
					NetMsg.Send_EntityMessage(Globals.Inst().GameEngine.DirectPlay, Globals.Inst().GameEngine.DirectPlay.Me, this.ParentEntity, ScatterLauncher.m_cMESSAGE_FIREID, sSeedNumbers);
				}
				else
				{
					// The no-energy sound plays only on clients and only for owned ships, so the
					// server stays silent.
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
			double nTime = 0.05;

			// Example: at 5 of 10 structure the delay is 0.05 + 0.5 = 0.55 s, and at 0 structure
			// it is 1.05 s.
			nTime += 1.0 * (1.0 - (this.StructurePoints / this.MaxStructurePoints));
			return(nTime);
		} // End Calcluate Time Between Shots
		//---------------------------------------------------
		public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
		{
			base.KeyProcess(oSession, oKey, bPressed);

			// Only the ship flown by this client reacts to its own Space key.
			if (oKey == Key.Space && Globals.Inst().OurShip != null && Globals.Inst().OurShip.PKey == this.ParentEntity.PKey)
			{
				this.m_bFiring = bPressed;
			}
		}
		//-------------------------------------------------
		public override void NetworkMessageReceived(Session oSession, long nMessageType, string sMessage)
		{
			try
			{
				if (nMessageType == ScatterLauncher.m_cMESSAGE_FIREID)
				{
					// Adopting the sender's seed before Fire reproduces its spread here, and Fire
					// then moves the counter past that seed.
					this.m_nNextSeedNumber = System.Convert.ToInt32(sMessage);
					Fire(oSession);
				}
			}
			catch(Exception oEx)
			{
				DSMisc.ShowErrors(oEx);
			}
		}
		#region Module Grid
		//------------------------------------------------------------------------------------------
		public override bool MGridIsInUse(int nXOffset, int nYOffset)
		{
			// Offsets (1,0), (2,0) and (1,-1) are occupied, while (0,0) only needs a Weapon slot
			// and stays unoccupied.
			if (((nXOffset >= 1 && nXOffset <= 2) && nYOffset == 0) || (nXOffset == 1 && nYOffset == -1))
			{
				return true;
			}
			return false;
		}
		//------------------------------------------------------------------------------------------
		public override enumModuleType MGridTypeNeeded(int nXOffset, int nYOffset)
		{
			if (((nXOffset >= 0 && nXOffset <= 2) && nYOffset == 0) || (nXOffset == 1 && nYOffset == -1))
			{
				return enumModuleType.Weapon;
			}
			return enumModuleType.CantBeUsed;
		}
		#endregion
		#region De/Serialization
		//---------------------------------------------------
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, m_bFiring);

			return oSerialize;
		}
		//---------------------------------------------------
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize) oSerialize.Get(0));
			this.m_bFiring	= oSerialize.GetBool(1);
		}
		#endregion
		#region Properties
		public bool Firing
		{
			get { return(this.m_bFiring); }
			set { this.m_bFiring = value; }
		}
		public override enumModuleType ModuleType
		{
			get { return(enumModuleType.Weapon); }
		}
		public override bool Active
		{
			get { return false; }
		}
		#endregion
	} // End Class
} // End Namespace
