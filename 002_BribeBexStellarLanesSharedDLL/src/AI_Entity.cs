/*
 * Drives computer-controlled ships: each Advance ticks timers and updates the exhaust effect,
 * then, unless the session disables AI or the ship is dead, picks a target and steers toward it.
 * Steering does not move the ship directly. It stores a signed turn value and a thrusting flag,
 * and CalculatePropertyTotal adds these to the angular and linear thrust totals that base movement
 * reads. Target choice and aim both measure from MostUpToDateLoc, so the Location and
 * ServerLocation passes compute the same turn. Subclasses add weapons through the module helpers
 * and fire from their own Advance after calling this one.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public enum enumAlertState
	{
		Rising = 0,
		Fading
	}
	
	public class AIEntity : ComplexEntity
	{
		/// <summary>
		/// Set by UpdateAIMovement and cleared on death; AdvanceThrustPM reads it to show the
		/// exhaust and CalculatePropertyTotal reads it to add linear thrust.
		/// </summary>
		private bool		m_bThrusting = false;
		/// <summary>
		/// Nearest viable entity found by UpdateAITarget, or null; it is rechecked every tick and
		/// replaced by a fresh search at least every five seconds.
		/// </summary>
		private Entity	m_oCurrentTarget = null;
		/// <summary>
		/// Seconds since the last full zone scan; reset whenever a scan runs.
		/// </summary>
		private double	m_nTimeSinceLastTargetSearch = 0.0f;
		/// <summary>
		/// Width and height in world units; Render draws this box and GetRegions uses half of X as
		/// the hit radius.
		/// </summary>
		private Vector2	m_vSize = new Vector2(10.0f, 10.0f);
		/// <summary>
		/// Key of the running exhaust particle manager; an empty key tells AdvanceThrustPM that a
		/// new one must be started.
		/// </summary>
		private string	m_sThrustPMGUID = "";
		private string m_sShipTexture = "";
		private double	m_nTimeSinceDeath = 0.0;
		private bool		m_bUseThrustPS = true;
		private double	m_nTimeSinceLastShot = 0.0;
		private double		m_nTimeBetweenShots;
		/// <summary>
		/// Not enforced as a speed cap here: CalculatePropertyTotal adds it as linear thrust
		/// whenever m_bThrusting is set.
		/// </summary>
		private double	m_nMaxVelocity = 1.0;
		private double	m_nMaxAngularVel;

		/// <summary>
		/// Signed turn amount, positive for clockwise, which CalculatePropertyTotal adds to angular
		/// thrust.
		/// </summary>
		private double	m_nTurning = 0.0;

		public AIEntity()
		{
			this.StructurePoints = 100.0f;
			this.MaxStructurePoints = 100.0f;
			this.FixedDamageRedux = 10.0;
			this.PercentDamageRedux = 0.5;
			this.LootID = LootConstants.m_cSHAGOT;

			// Each stat starts from a base value (3 s between shots, 4 angular, 130 speed) shifted
			// by a random term from GetRnd, so ships of one kind differ slightly.
			this.TimeBetweenShots = 3.0f + DSMisc.GetRnd() * 2.0 - 1.0;
			this.MaxAngularVel = 4.0f + DSMisc.GetRnd() * 2.0 - 1.0;
			this.m_nMaxVelocity = 130.0f + DSMisc.GetRnd() * 160.0 - 80.0;
				
			// Runs before subclass constructors, which then add their modules to BaseChassis.
			this.AddChassis(new AIChassis(this));
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance (oSession, nElapsedTime);

			this.m_nTimeSinceLastShot += nElapsedTime;
			this.m_nTimeSinceDeath += nElapsedTime;

			// Runs even when dead or with AI disabled, so it can shut the exhaust effect down in
			// those states.
			this.AdvanceThrustPM();

			if(!oSession.Debug_NoAI && !this.IsDead) 
			{
				this.UpdateAITarget(oSession, nElapsedTime);

				// Both the displayed location and the server copy are steered; the copy is only
				// touched when it exists.
				this.Location = this.UpdateAIMovement(this.Location, nElapsedTime);

				if(this.ServerLocation != null) 
				{
					this.ServerLocation = this.UpdateAIMovement(this.ServerLocation, nElapsedTime);
				}
			}
		}

		private void UpdateAITarget(Session oSession, double nElapsedTime)
		{
			Entity		oEntityChecking = null;
			Zone		oZone = null;
			double		nBestScore = 0.0;
			double		nDist = 0.0;

			//Check the current target if it is viable. If it is not, then blank it out and 
			//search for a new one.
			if(this.m_oCurrentTarget != null) 
			{
				if(!this.IsTargetViable(oSession, this.m_oCurrentTarget))
				{
					this.m_oCurrentTarget = null;
				}
			}

			//Finding a new target is a pretty slod operation so only do it ocassionally.
			this.m_nTimeSinceLastTargetSearch += nElapsedTime;
			// Scans when there is no target, after five seconds, or when the target has died; the
			// IsDead test is only reached for a non-null target. A rescan can replace a
			// still-viable target with a nearer one.
			if((this.m_oCurrentTarget == null) || 
				(this.m_nTimeSinceLastTargetSearch > 5.0) ||
				this.m_oCurrentTarget.IsDead)
			{
				//Search for a new target.
				oZone = oSession.Zones[this.MostUpToDateLoc.ZoneID.ToString()];
				this.m_nTimeSinceLastTargetSearch = 0.0;

				foreach(Entity oEntity in oZone.Entitys.Values)
				{
					if(this.IsTargetViable(oSession, oEntity))
					{
						// Only types whose direct base is Entity qualify; AIEntity derives from
						// ComplexEntity and Shagot and Vux from AIEntity, so AI ships never pick
						// each other.
						if(oEntity.GetType().BaseType == typeof(Entity))
						{
							//Not shooting other ships of same type (as they tend to do a lot of damage)
							if(oEntity.MostUpToDateLoc.ZoneID == this.MostUpToDateLoc.ZoneID)
							{
								// Keeps the closest candidate under 4000 units: with candidates at
								// 1200 and 800, the first sets nBestScore to 1200 and the second
								// replaces it. If none qualifies, the target becomes null.
								nDist = DSMath.Distance(	(double)(oEntity.MostUpToDateLoc.Pos.X), (double)(oEntity.MostUpToDateLoc.Pos.Y), 
									(double)(this.MostUpToDateLoc.Pos.X), (double)(this.MostUpToDateLoc.Pos.Y));
								if(nDist < 4000.0)
								{
									if((oEntityChecking == null) || (nDist < nBestScore))
									{
										nBestScore = nDist;
										oEntityChecking = oEntity;
									}
								}
							}
						}
					}
				}

				this.m_oCurrentTarget = oEntityChecking;
			}
		}

		/// <summary>
		/// Returns true if the target is elegible to be targetted.
		/// </summary>
		private bool IsTargetViable(Session oSession, Entity oEntity)
		{
			Zone oZone = null;
			
			oZone = oSession.Zones[this.MostUpToDateLoc.ZoneID.ToString()];

			// Only entities with an assigned owning socket qualify; the last test confirms the
			// entity is still registered in this ship's zone, not just tagged with the same zone
			// ID.
			return (	(oEntity != null) &&
				(oEntity.OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED) &&
				!oEntity.IsDead	&&
				(oEntity.IsInPlay) &&
				(oEntity.IsVisible) && 
				(oEntity.MostUpToDateLoc.ZoneID == this.MostUpToDateLoc.ZoneID) &&
				(oZone.Entitys.ContainsKey(oEntity.PKey)));
		}
		

		/// <summary>
		/// Move using their current location and the target. Include turning to face the eothing 
		/// they are trying to hit. Return the location the AI thinks they are at.
		/// </summary>
		private Location UpdateAIMovement(Location oLocationToMove, double nElapsedTime)
		{
			// Works on a copy, so the caller's location changes only through the return value;
			// turn and thrust go into fields, not into the copy.
			Location						oNewLoc = new Location(oLocationToMove);
			DSMath.enumSHORTDISTTOANGLE		nShortestDist = DSMath.enumSHORTDISTTOANGLE.enumSame;
			double							nAngDiff = 0.0;
			
			if(this.m_oCurrentTarget != null) 
			{
				// The angle is measured from MostUpToDateLoc, not from oLocationToMove, so both
				// calls in one tick produce the same turn.
				nAngDiff = this.GetAngleDiffToPrey(ref nShortestDist);
				if(nShortestDist == DSMath.enumSHORTDISTTOANGLE.enumCW)
				{
					// Turn rate grows with the error and is capped: an error of 1.0 rad with a cap
					// of 4.2 gives 3.0. Any direction other than clockwise, including enumSame,
					// gives a negative value.
					this.m_nTurning = Math.Min(2.0 + nAngDiff, this.m_nMaxAngularVel);
				}
				else
				{
					this.m_nTurning = 0.0f - (Math.Min(2.0 + nAngDiff, this.m_nMaxAngularVel));
				}

				// Within 0.2 rad the spin is cleared on the returned location, so leftover spin
				// does not carry the ship past its aim.
				if(nAngDiff < 0.20)
				{
					oNewLoc.AngularMomentum = 0.0f;
				}

				// only thrust if we're in a relativly forward cone of our target
				// so we don't thrust backwards
				this.m_bThrusting = (nAngDiff < (Math.PI / 4));
			}
			else
			{
				// With no target the ship coasts, with no turn and no thrust.
				this.m_nTurning = 0.0;
				this.m_bThrusting = false;
			}

			return oNewLoc;
		}

		/// <summary>
		/// Overload that discards the turn direction; it returns 0 when there is no target.
		/// </summary>
		public double GetAngleDiffToPrey()
		{
			DSMath.enumSHORTDISTTOANGLE		nShortestDist = DSMath.enumSHORTDISTTOANGLE.enumSame;
			
			return this.GetAngleDiffToPrey(ref nShortestDist);
		}

		public double GetAngleDiffToPrey(ref DSMath.enumSHORTDISTTOANGLE nShortestDist)
		{
			double	 			nAngleDiff = 0.0;
			double				nThatAngle = 0.0;
			double				nFixedAngle = 0.0;
		
			if(this.m_oCurrentTarget != null)
			{
				// Both Y values are negated so the angle is taken with Y pointing up.
				nThatAngle = DSMath.CalculateRadAngle(	(double)this.MostUpToDateLoc.Pos.X, (double)(-this.MostUpToDateLoc.Pos.Y),
					(double)(this.m_oCurrentTarget.MostUpToDateLoc.Pos.X), (double)(-this.m_oCurrentTarget.MostUpToDateLoc.Pos.Y));
				// The ship's angle is mirrored (2π minus it) and a quarter turn is taken off the
				// target angle, so both are compared in one frame.
				nFixedAngle = (Math.PI * 2.0) - this.MostUpToDateLoc.Angle;
				nThatAngle -= Math.PI / 2.0;

				nAngleDiff = DSMath.AngleRadDiff(nFixedAngle, nThatAngle);
				nShortestDist = DSMath.ShortestDirectionToRadAngle(nFixedAngle, nThatAngle);
			}

			// Stays 0 with no target, a value the callers' aim thresholds would accept, so Shagot
			// and Vux check CurrentTarget first.
			return nAngleDiff;
		}

		private void AdvanceThrustPM()
		{
			double					nAngle = 0.0f;
			DSParticleManager		oPM = null;
			Vector2					vEmitPoint = Vector2.Empty;

			// Exhaust is drawn only off the server, for living ships with the effect enabled; in
			// every other state an existing effect is run down.
			if((!this.IsDead) && (this.m_bUseThrustPS) && (this.StructurePoints > 0.0) && !Globals.Inst().IAmTheServer)
			{
				if((this.m_bThrusting) && (!this.IsDead)) 
				{
					// With no key, a new effect is started and its key kept; later ticks look it
					// up by that key.
					if(this.m_sThrustPMGUID.Length == 0) 
					{
						oPM = SLEntityEffect.StartAIThrusterThrust(new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f), this.Location.ZoneID.ToString());
						this.m_sThrustPMGUID = oPM.GUID;
					}
					else 
					{
						oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(this.m_sThrustPMGUID);
					}
				
					if(oPM != null)
					{
						oPM.RunDown = false;
				
						// The emit point sits a quarter turn from the ship's angle, half the
						// ship's height from its centre; a Y size of 30 puts it 15 units out.
						nAngle = this.Angle + (Math.PI / 2.0);
						vEmitPoint = new Vector2(	
							(float)(this.Pos.X + Math.Cos(nAngle) * (this.m_vSize.Y / 2.0)), 
							(float)(this.Pos.Y + Math.Sin(nAngle) * (this.m_vSize.Y / 2.0)));
							
						oPM.EmitterPosition = new Vector2(vEmitPoint.X, vEmitPoint.Y);
						oPM.EmitterDirection = new Vector2(
							(float)(Math.Cos(nAngle)), (float)(-Math.Sin(nAngle)));
						oPM.EmittersVelocity = new Vector2(oPM.EmitterDirection.X / 2.0f, oPM.EmitterDirection.Y / 2.0f);
						oPM.EmitVelocity = 5.0f;
					}
					else
					{
						// The manager could not be found, so the key is cleared and the next
						// thrusting tick starts a new one.
						this.TurnOffThrustPM();
					}
				}
				else
				{
					if((this.m_sThrustPMGUID.Length > 0)) 
					{
						this.TurnOffThrustPM();
					}
				}
			}
			else
			{
				if(this.m_sThrustPMGUID.Length > 0) 
				{
					this.TurnOffThrustPM();
				}
			}
		}

		private void TurnOffThrustPM()
		{
			DSParticleManager		oPM = null;

			// With no game engine the key stays set, so a later call can still run the effect
			// down.
			if((this.m_sThrustPMGUID.Length > 0) && (Globals.Inst().GameEngine != null))
			{
				oPM = Globals.Inst().GameEngine.ParticleSystem.GetParticleManager(this.m_sThrustPMGUID);
				if(oPM != null) 
				{
					oPM.RunDown = true;
				}
				// The key is cleared whether or not the manager was found, so AdvanceThrustPM
				// starts a fresh effect the next time thrust is needed.
				m_sThrustPMGUID = "";
			}
		}

		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			double		nExtra = 0.0;
			bool		bWasDead = false;

			// Captured before the base applies damage, so the death handling below runs only on
			// the killing hit.
			bWasDead = this.IsDead;
			nExtra = base.DealDamage(oSession, oEntityDealingDamage, nAmount, oDamageWhere);

			if(this.IsDead && !bWasDead)
			{
				this.m_bThrusting = false;
				this.m_nTimeSinceDeath = 0.0f;
				// A wreck with no spin gets a random one from GetRnd so it tumbles; any existing
				// spin is kept.
				if(this.AngularMomentum == 0.0f)
				{
					this.AngularMomentum = DSMisc.GetRnd() * 2.0f - 1.0f;
				}
				TurnOffThrustPM();
			}

			return nExtra;
		}


		public override void Render(RenderSettings oRenderSettings)
		{
			Vector2				vStart = Vector2.Empty, vEnd = Vector2.Empty;
			Rectangle			rrDrawLoc = Rectangle.Empty;
			int					nColor = 0;
			double				nTransparency = 0.0;
		
			if((oRenderSettings.RenderType == enumRenderType.Topside) && 
				(oRenderSettings.InGameScreen != enumGameScreen.Editor))
			{
				// Corners are truncated to whole world units before conversion, and the rectangle
				// comes from their screen difference, so the drawn size follows whatever scaling
				// ConvertWorldPtToScreenPt applies.
				vStart = Globals.Inst().Session.ConvertWorldPtToScreenPt(
					oRenderSettings, new Vector2(
					(float)((int)(this.Pos.X - (m_vSize.X / 2.0f))), 
					(float)((int)(this.Pos.Y - (m_vSize.Y / 2.0f)))));
				vEnd = Globals.Inst().Session.ConvertWorldPtToScreenPt(
					oRenderSettings, new Vector2((float)((int)(this.Pos.X + (m_vSize.X / 2.0f))), 
					(float)((int)(this.Pos.Y + (m_vSize.Y / 2.0f)))));
				rrDrawLoc = new Rectangle((int)(vStart.X), (int)(vStart.Y), (int)(vEnd.X - vStart.X), (int)(vEnd.Y - vStart.Y));

				// A non-white base colour from the settings replaces the ship's own colour;
				// otherwise living ships draw white and dead ones grey.
				if(oRenderSettings.BaseDrawColor != Color.White)
				{
					nColor = oRenderSettings.BaseDrawColor.ToArgb();
				}
				else
				{
					if(!this.IsDead)
					{
						nColor = (Color.White).ToArgb();
					}
					else
					{
						nColor = (Color.Gray).ToArgb();
					}
				}

				// The larger of the settings' transparency and the fade-out transparency is used.
				nTransparency = DSMisc.Max(oRenderSettings.PercentTransparent, this.FadeoutTransparency());

				Globals.Inst().GameEngine.RenderTexture2D(this.m_sShipTexture, Rectangle.Empty, 
					rrDrawLoc, new Vector2((float)(rrDrawLoc.Width / 2.0), (float)(rrDrawLoc.Height / 2.0)),
					this.Angle, nTransparency, false, nColor);
			}

			base.Render(oRenderSettings);
		}

		public override ArrayList GetRegions()
		{
			ArrayList		alRegions = new ArrayList();
			// One circle with a radius of half the width, so the height does not affect the hit
			// region.
			RegionCircle	oRegion = new RegionCircle(new Vector2(this.MostUpToDateLoc.Pos.X, this.MostUpToDateLoc.Pos.Y), this.m_vSize.X / 2.0f);

			alRegions.Add(oRegion);
			return alRegions;
		}

		public override double CalculatePropertyTotal(enumEntProperties nPropertyToGet)
		{
			double		nTotal = 0.0;

			nTotal = base.CalculatePropertyTotal(nPropertyToGet);

			// Adds the AI's own steering on top of what the base returns: the signed turn for
			// angular thrust and, only while thrusting, m_nMaxVelocity for linear thrust.
			if(nPropertyToGet == enumEntProperties.Movement_AngularThrust)
			{
				nTotal += this.m_nTurning;
			}
			else if(nPropertyToGet == enumEntProperties.Movement_LinearThrust)
			{
				if(this.m_bThrusting)
				{
					nTotal += this.m_nMaxVelocity;
				}
			}

			return nTotal;
		}


		public void AddModuleToEntity(Type oModuleType)
		{
			Module			oModule = null;

			// The module type needs a constructor that takes this entity; the chassis is set on
			// the module before it is added to BaseChassis.
			oModule = (Module)Activator.CreateInstance(oModuleType, new object[] {this});
			oModule.CreatedAsNewItem();
			oModule.Chassis = this.BaseChassis;
			this.BaseChassis.AddModule(oModule);
		}

		public void AddModuleToEntity(int nModuleID)
		{
			GenericModule			oModule = null;

			oModule = new GenericModule(this, nModuleID);
			oModule.CreatedAsNewItem();
			oModule.Chassis = this.BaseChassis;
			this.BaseChassis.AddModule(oModule);
		}

		public Module GetModuleByType(Type oModuleType)
		{
			Module					oModuleReturn = null;
			Module					oModuleChecking = null;
			int						nCounter = 0;

			try
			{
				// Matches the exact runtime type, so subclasses of oModuleType are not found, and
				// when several match the last in Modules order wins. Returns null if nothing
				// matches; on an exception the error is shown and anything found so far is
				// returned.
				for(nCounter = 0; nCounter < this.BaseChassis.Modules.Count; nCounter++)
				{
					oModuleChecking = (Module)(this.BaseChassis.Modules.GetByIndex(nCounter));
					if(oModuleChecking.GetType() == oModuleType)
					{
						oModuleReturn = oModuleChecking;
					}
				}
			}
			catch(Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}

			return oModuleReturn;
		}

		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();
			// Slots 0 to 3 must match the reads in DeSerialize; texture, size, target and timers
			// are not written, so the receiving side keeps its constructor values for them.
			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, this.m_nTimeBetweenShots);
			oSerialize.Set(2, this.m_nMaxAngularVel);
			oSerialize.Set(3, this.m_nMaxVelocity);
			return oSerialize;
		}

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			this.m_nTimeBetweenShots = oSerialize.GetDouble(1);
			this.m_nMaxAngularVel = oSerialize.GetDouble(2);
			this.m_nMaxVelocity = oSerialize.GetDouble(3);
		}


		#region PublicProperties
		public string ThrustPMGUID
		{
			get{return this.m_sThrustPMGUID;}
			set{this.m_sThrustPMGUID = value;}
		}

		public string ShipTexture
		{
			get { return m_sShipTexture; }
			set { m_sShipTexture = value; }
		}

		public Vector2 Size
		{
			get {return this.m_vSize;}
			set {this.m_vSize = value;}
		}

		public double TimeBetweenShots
		{
			get{return this.m_nTimeBetweenShots;}
			set{this.m_nTimeBetweenShots = value;}
		}

		public double MaxAngularVel
		{
			get{return this.m_nMaxAngularVel;}
			set{this.m_nMaxAngularVel = value;}
		}

		public bool UseThrustPS
		{
			get {return this.m_bUseThrustPS;}
			set {this.m_bUseThrustPS = value;}
		}

		public Entity CurrentTarget
		{
			get{return this.m_oCurrentTarget;}
		}
		#endregion
	}

	public class AIChassis : Chassis
	{
		public AIChassis()
		{
			// Only the constructor that takes the owning entity is usable.
			throw new Exception("Initializing Chassis with wrong constructor.");
		}

		public AIChassis(ComplexEntity oParentEntity) : base()
		{
			this.ParentEntity = oParentEntity;
			this.CGridWidth = 3;
			this.CGridHeight = 3;
		}

		/// <summary>
		/// Reports this chassis as never active.
		/// </summary>
		public override bool Active
		{
			get
			{
				return false;
			}
		}
	}
}
