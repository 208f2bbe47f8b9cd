/*
 * Models a game object that moves, takes damage, gains experience and is synced over the network,
 * built on the Structure damage and mass values. Advance is the per-frame step. It counts down
 * timers and drops expired temporary property changes. It applies zone gravity and turns thrust
 * and drag property totals into velocity on the local Location and, when one is set, on
 * ServerLocation. It then advances both locations and flushes accrued damage as rolling text.
 * DealDamage reduces damage through Structure, feeds AccrueDamageRollingText and on death calls
 * HandleEntityDeath, which on the server hands out EXP and loot.
 */
using System;
using System.Collections;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Entity : Structure
	{
		//===== Private Constant =====
			private const double m_cLEVELUPGLARETIME = 0.8;

		//===== Private members =====
			private double m_nTimeToShrinkFull;
			/// <summary>
			/// Seconds left in the shrink phase. m_nTimeToShrinkFull keeps its starting length so
			/// the fraction left can be computed. m_nTimeToStayShrunk only counts down once this
			/// reaches zero.
			/// </summary>
			private double m_nTimeToShrink;
			private double m_nTimeToStayShrunk;
			private double m_nTimeHasBeenDead;
			/// <summary>
			/// Grows on every Advance; nothing in this class resets it.
			/// </summary>
			private double m_nTimeSinceLastCollision;
			/// <summary>
			/// Local position and motion, created with the entity and filled in place by
			/// DeSerialize.
			/// </summary>
			private Location m_oLocation = new Location();
			/// <summary>
			/// Second copy of position and motion, null until assigned. When set, Advance applies
			/// the same thrust and drag to it, and MostUpToDateLoc prefers it over the local copy.
			/// </summary>
			private Location m_oServerLocation;
			private Location m_oLastServerLocation;
			private bool m_bFadingOut;
			private double m_nTimeFadeStarted;
			private double m_nTimeToFadeOut;
			private bool m_bRecoilsAfterCollision = true;
			private bool m_bCollidesWithOtherEntitys = true;
			private DSNetPKey m_oPKey;
			private double m_nTotalElapsedTime;
			private bool m_bIsDead;
			/// <summary>
			/// Starts as the no-socket value; while it stays that way AdvanceGravitationalPull
			/// applies no gravity to this entity.
			/// </summary>
			private long m_nOwnerSocketID = MiscConstants.m_cNOSOCKETIDASSIGNED;
			private bool m_bIsInPlay = true;
			/// <summary>
			/// Advance adds elapsed time to the lite-send counter; the full-send counter is not
			/// advanced anywhere in this class.
			/// </summary>
			private double m_nTimeSinceLastLiteSend = 0;
			private double m_nTimeSinceLastFullSend = 0;
			private long m_nEXP = 0;
			private long m_nNextLevelEXP = 0;
			/// <summary>
			/// Seconds of level-up glare left, counted down to zero by Advance.
			/// </summary>
			private double m_nCountdownFromLevelUp = 0;
			private bool m_bIsVisible = true;
			private long m_nLevelID = 1;
			private ArrayList m_oLevelSpecialTraits = new ArrayList();
			private enumEntityType m_nEntityType = enumEntityType.None;
			/// <summary>
			/// Experience handed out when this entity dies on the server; zero or less grants none.
			/// </summary>
			private long m_nEXPValue = 10;
			private bool m_bCanPickUpItems = false;
			/// <summary>
			/// Only values above zero make HandleEntityDeath drop floating loot.
			/// </summary>
			private int m_nLootID = -1;
			/// <summary>
			/// Reduced damage gathered for the pending rolling-text message; m_nDamageDone holds
			/// the matching raw amount. Advance resets both after display.
			/// </summary>
			private double m_nDamageAccrued = 0;
			private double m_nDamageDone = 0;
			private Vector2 m_vDamageAcrruedLocation = Vector2.Empty;
			private double m_nAppTimeDamageStartedAccruing;
			private double m_nAppTimeOfLastDamageAccruing;
			private double m_nAppTimeOfLastDamageRendering;
			private bool m_bDamageHasBeenAccrued;
			public bool m_bIsWaveEntity = false;
			/// <summary>
			/// Indexed by enumEntProperties; GetPropertyTotal stores each computed total here and
			/// the app time of that store in the next array.
			/// </summary>
			private double[] m_naCEPropertyTotals = new double[(int)enumEntProperties.LastItem];
			private double[] m_daCEPropertyTotalsLastUpdate = new double[(int)enumEntProperties.LastItem];
			/// <summary>
			/// Holds TemporaryPropertyChange entries added by AddTemporaryProperty, summed by
			/// CalculatePropertyTotal and dropped by Advance once expired.
			/// </summary>
			private ArrayList m_oTempProperties = new ArrayList();
			

			/// <summary>
			/// Timed additive change to one property: CalculatePropertyTotal adds Change while the
			/// entry is listed, and Advance removes it once more than Duration seconds of app time
			/// have passed since StartTime.
			/// </summary>
			private class TemporaryPropertyChange
			{
				private enumEntProperties m_nProperty = enumEntProperties.LastItem;
				private double m_nStartTime;
				private double m_nDuration;
				private double m_nChange;

				public enumEntProperties Property
				{
					get { return m_nProperty; }
					set { m_nProperty = value; }
				}
				public double StartTime
				{
					get { return m_nStartTime; }
					set { m_nStartTime = value; }
				}
				public double Duration
				{
					get { return m_nDuration; }
					set { m_nDuration = value; }
				}
				public double Change
				{
					get { return m_nChange; }
					set { m_nChange = value; }
				}
			}


		//===== Constructors =====
			public Entity() : base()
			{
				// Each new entity takes a fresh key from the global generator; DeSerialize later
				// fills this same key object from the serialized slot.
				m_oPKey = Globals.Inst().PrimaryKey.GetNewPrimarykey();
			}
		
		
		
		//===== Public methods =====
			public virtual void Advance(Session oSession, double nElapsedTime)
			{
				TemporaryPropertyChange oTemporaryPropertyChange = null;
				string sText = string.Empty;
				double nDrag = 0;
				double nAngularDrag = 0;
				double nAngle = 0;
				double nAngularThrust = 0;
				double nLinearThrust = 0;
				double nNewVelocity =0;


				// The glare countdown is clamped at zero so Render stops tinting once it runs out.
				if (m_nCountdownFromLevelUp > 0)
				{
					m_nCountdownFromLevelUp -= nElapsedTime;
					if (m_nCountdownFromLevelUp < 0)
					{ m_nCountdownFromLevelUp = 0; }
				}

				// Mass is a divisor for angular thrust here, for gravity and in ApplyThrust, so a
				// zero mass stops the frame with an exception.
				if (Mass == 0)
					{ throw new Exception("The mass of this entity is zero."); }


				m_nTimeSinceLastLiteSend += nElapsedTime;
				
				//Shrink effect
				if (m_nTimeToShrink > 0)
				{
					// Shrinking runs first; only after it reaches zero does the stay-shrunk time
					// count down, each clamped at zero. For example, StartShrinkEeffect(1, 2)
					// shrinks over 1 s, then stays shrunk for 2 s.
					m_nTimeToShrink = DSMisc.Max(0, m_nTimeToShrink - nElapsedTime);
				}
				else if (m_nTimeToStayShrunk > 0)
				{
					m_nTimeToStayShrunk = DSMisc.Max(0, m_nTimeToStayShrunk - nElapsedTime); 
				}
				
				m_nTotalElapsedTime+=nElapsedTime;
				m_nTimeSinceLastCollision += nElapsedTime;
				// TimeHasBeenDead grows only while IsDead is set.
				if (IsDead)
				{
					m_nTimeHasBeenDead += nElapsedTime;
				}

				//Drop expired temporary property changes
				for (int t = 0; t <  m_oTempProperties.Count; t++)
				{
					if (t > m_oTempProperties.Count)
						{ break; }

					oTemporaryPropertyChange = (TemporaryPropertyChange)m_oTempProperties[t];
					// An entry expires on engine app time, not session elapsed time: it goes once
					// more than Duration seconds have passed since it was added.
					if (Globals.Inst().GameEngine.AppTime - oTemporaryPropertyChange.StartTime > oTemporaryPropertyChange.Duration)
					{ m_oTempProperties.RemoveAt(t); }
				}

				//Apply gravity
				AdvanceGravitationalPull(oSession, nElapsedTime);

				// While the session is debug-paused, thrust, drag and movement are skipped, though
				// the timers above still run.
				if (!oSession.Debug_Pause)
				{
					//Set Aceleration/Velocity and rotational momentum

					nLinearThrust = GetPropertyTotal(enumEntProperties.Movement_LinearThrust) * nElapsedTime;
					// Linear thrust is scaled by elapsed time but not divided by mass. Angular
					// thrust is divided by mass and replaces AngularMomentum outright rather than
					// adding to it.
					nAngularThrust = GetPropertyTotal(enumEntProperties.Movement_AngularThrust) / Mass;
					
					// Thrust is subtracted along Angle plus PI/2. At Angle 0 that adds
					// -cos(PI/2)*t = 0 to X and -sin(PI/2)*t = -t to Y, so thrust 100 over 0.1 s
					// lowers Vel.Y by 10.
					Vel = new Vector2((float)(Vel.X - Math.Cos(Angle + (Math.PI / 2)) * nLinearThrust), (float)(Vel.Y - Math.Sin(Angle + (Math.PI / 2)) * nLinearThrust));
					AngularMomentum = nAngularThrust;
					if (ServerLocation != null)
					{
						ServerLocation.AngularMomentum = nAngularThrust;
						// The server copy is pushed along ServerLocation.Angle with the same
						// PI/2 offset used for the local location.
						ServerLocation.Vel = new Vector2((float)(ServerLocation.Vel.X - Math.Cos(ServerLocation.Angle + (Math.PI / 2)) * nLinearThrust), (float)(ServerLocation.Vel.Y - Math.Sin(ServerLocation.Angle + (Math.PI / 2)) * nLinearThrust));
					}


					//Calculate velocity penalty due to drag
					nDrag = GetPropertyTotal(enumEntProperties.Movement_EtherialLinearDrag);
					nAngularDrag = GetPropertyTotal(enumEntProperties.Movement_EtherialAngularDrag);
				
					// Drag keeps the direction and only shortens the speed. The velocity is split
					// into angle and length, the length is moved toward 0 by drag times elapsed
					// time, and the vector is rebuilt.
					nAngle = DSMath.CalculateRadAngle(0, 0, (double)Vel.X, (double)Vel.Y);
					nNewVelocity = DSMath.MoveTowords(0, Vel.Length(), nDrag * nElapsedTime);
					Vel = new Vector2((float)(Math.Cos(nAngle) * nNewVelocity), (float)(Math.Sin(nAngle) * nNewVelocity));
					AngularMomentum = DSMath.MoveTowords(0, AngularMomentum, nAngularDrag * nElapsedTime);

					if (ServerLocation != null)
					{
						// The same drag is applied to the server copy, starting from its own
						// velocity.
						nAngle = DSMath.CalculateRadAngle(0, 0, (double)ServerLocation.Vel.X, (double)ServerLocation.Vel.Y);
						nNewVelocity = DSMath.MoveTowords(0, ServerLocation.Vel.Length(), nDrag * nElapsedTime);
						ServerLocation.Vel = new Vector2((float)(Math.Cos(nAngle) * nNewVelocity), (float)(Math.Sin(nAngle) * nNewVelocity));
						ServerLocation.AngularMomentum = DSMath.MoveTowords(0, ServerLocation.AngularMomentum, nAngularDrag * nElapsedTime);
					}

					//Apply locations
					m_oLocation.Advance(oSession, nElapsedTime);
					// Both locations are advanced by the same elapsed time after their velocities
					// are set.
					if (m_oServerLocation != null)
					{ m_oServerLocation.Advance(oSession, nElapsedTime); }
				}

				//Fade out of existance
				if (m_bFadingOut)
				{
					// Fade timing uses TotalElapsedTime, which grows in Advance. A fading entity
					// is removed from the session on the first frame at or past the fade length
					// after StartFadeout.
					if (TotalElapsedTime - m_nTimeFadeStarted >= m_nTimeToFadeOut)
					{ oSession.RemoveEntity(this); }
				}
				
				//Rolling text
				double nAppTime = Globals.Inst().GameEngine.AppTime;
				if (m_bDamageHasBeenAccrued)
				{
					// Accrued damage is shown once it has gathered for more than 1 s, no hit has
					// come for 0.25 s, or more than 2 s have passed since the last display. So if
					// nothing was shown in the last 2 s, the first hit appears on the next
					// Advance.
					if (nAppTime - m_nAppTimeDamageStartedAccruing > 1 ||
					nAppTime - m_nAppTimeOfLastDamageAccruing > 0.25 || 
					nAppTime - m_nAppTimeOfLastDamageRendering > 2)
					{
						// The text is the reduced damage with no decimals, plus the raw amount in
						// parentheses when that differs and is positive; 12 taken from 20 dealt
						// shows -12 (20).
						sText = "-" + m_nDamageAccrued.ToString("0");
						if (m_nDamageDone != m_nDamageAccrued && m_nDamageDone > 0)
						{ sText += " (" + m_nDamageDone.ToString("0") + ")"; }
						
						// The server also broadcasts the text over DirectPlay, while every
						// instance adds it to its own session.
						if (Globals.Inst().IAmTheServer)
						{
							NetMsg.Send_RollingText(Globals.Inst().GameEngine.DirectPlay, m_vDamageAcrruedLocation, Vel, Color.Red.ToArgb(), sText);
						}
						oSession.AddRollingText(m_vDamageAcrruedLocation, Vel, sText, Color.Red);		

						// Clearing the totals and flag makes the next hit start a new accumulation
						// in AccrueDamageRollingText.
						m_nAppTimeOfLastDamageRendering = Globals.Inst().GameEngine.AppTime;
						m_nDamageAccrued = 0;
						m_bDamageHasBeenAccrued = false;
						m_nAppTimeDamageStartedAccruing = 0;
					}
				}
			}

			/// <summary>
			/// Gravity acts only on entities that are not SuperMass and have an owner socket. The
			/// zone found by the location's ZoneID gives the pull at Pos, and pulls of length 20 or
			/// less are ignored. The pull is divided by Mass and subtracted from the local Vel
			/// only, so with mass 2 a pull of (30, 0) lowers Vel.X by 15.
			/// </summary>
			public virtual void AdvanceGravitationalPull(Session oSession, double nElapsedTime)
			{
				Zone oZone = null;
				Vector2 vGravity = Vector2.Empty;

				if (!SuperMass && OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED)
				{
					oZone = (Zone)oSession.Zones[Location.ZoneID.ToString()];
					vGravity = oZone.GetGravitationalPull(nElapsedTime, Pos);
					
					if (vGravity.Length() > 20)
					{
						Vel = new Vector2((float)(Vel.X - (vGravity.X / Mass)), (float)(Vel.Y - (vGravity.Y / Mass)));
					}
				}
			}

			/// <summary>
			/// While either shrink timer runs, zoom and base color are scaled by the fraction of
			/// shrink time left, so halfway through both are halved. In the stay-shrunk phase both
			/// are multiplied by zero, and the rebuilt color keeps full alpha.
			/// </summary>
			public virtual void PreRenderRenderSettingsChange(RenderSettings oRenderSettings)
			{
				double nPercent = 0;
				
				//Apply shrinkage
				if (m_nTimeToShrink > 0 || m_nTimeToStayShrunk > 0)
				{
					if (m_nTimeToShrink > 0)
					{ nPercent = m_nTimeToShrink / m_nTimeToShrinkFull; }
					else
					{ nPercent = 0; }

					oRenderSettings.ZoomLevel *= nPercent;
					oRenderSettings.BaseDrawColor = Color.FromArgb((int)(oRenderSettings.BaseDrawColor.R * nPercent), (int)(oRenderSettings.BaseDrawColor.G * nPercent), (int)(oRenderSettings.BaseDrawColor.B * nPercent));
				}
			}

			/// <summary>
			/// In this class it only darkens the base color for the level-up glare. The fraction p
			/// of the 0.8 s glare left maps to a brightness that falls from 1 to 0 as p goes from 1
			/// to 0.5, then rises back to 1 as p reaches 0. For example, 0.6 s left gives p 0.75
			/// and brightness 0.5.
			/// </summary>
			public virtual void Render(RenderSettings oRenderSettings)
			{
				double nPercent = 0;

				if (m_nCountdownFromLevelUp > 0)
				{
					nPercent = m_nCountdownFromLevelUp / m_cLEVELUPGLARETIME;
					if (nPercent > .5)
					{
						nPercent = (nPercent - 0.5) / 0.5;
						oRenderSettings.BaseDrawColor = Color.FromArgb((int)(oRenderSettings.BaseDrawColor.R * nPercent), (int)(oRenderSettings.BaseDrawColor.G * nPercent), (int)(oRenderSettings.BaseDrawColor.B * nPercent));
					}
					else
					{
						nPercent = 1-(nPercent / 0.5);
						oRenderSettings.BaseDrawColor = Color.FromArgb((int)(oRenderSettings.BaseDrawColor.R * nPercent), (int)(oRenderSettings.BaseDrawColor.G * nPercent), (int)(oRenderSettings.BaseDrawColor.B * nPercent));
					}
				}
			}

			/// <summary>
			/// Rotates a world point about Pos by minus Angle, keeping its distance. Y is negated
			/// when measuring the angle and again when rebuilding, so the math runs Y-up; a point
			/// at Pos stays at Pos.
			/// </summary>
			public virtual Vector2 GetRotatedWorldPt(Vector2 vWorldPt)
			{
				Vector2 vRetVal = Vector2.Empty;
				double nAngle = 0;
				double nDistance = 0;

				nAngle = DSMath.CalculateRadAngle(Pos.X, -Pos.Y, vWorldPt.X, -(vWorldPt.Y));
				nDistance = DSMath.Distance(Pos.X, Pos.Y, vWorldPt.X, vWorldPt.Y);
				vRetVal.X = (float)(Math.Cos(nAngle - Angle) * nDistance + Pos.X);
				vRetVal.Y = (float)(Math.Sin(nAngle - Angle) * -nDistance + Pos.Y);
				
				return vRetVal;
			}

			/// <summary>
			/// Draws one texture of vSize world units centered on Pos, rotated by Angle about the
			/// rectangle center, only in the Topside view and outside the Editor screen. The
			/// rectangle starts at the converted top-left world corner and is scaled by ZoomLevel.
			/// Transparency is the larger of the settings value and the fade-out fraction.
			/// </summary>
			public void RenderSimple(RenderSettings oRenderSettings, string sTextureKey, Vector2 vSize)
			{
				Vector2 vResult = Vector2.Empty;
				Vector2 vWorldPoint = Vector2.Empty;
				Rectangle oRect = Rectangle.Empty;

				double nTransparency = 0;

				if (oRenderSettings.RenderType == enumRenderType.Topside &&
					oRenderSettings.InGameScreen != enumGameScreen.Editor)
				{
					vWorldPoint = new Vector2((float)(Pos.X - vSize.X / 2), (float)(Pos.Y - vSize.Y / 2));
					vResult = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vWorldPoint);

					oRect = new Rectangle((int)vResult.X, (int)vResult.Y, (int)((vSize.X) * oRenderSettings.ZoomLevel), (int)((vSize.Y) * oRenderSettings.ZoomLevel));
					nTransparency = DSMisc.Max(oRenderSettings.PercentTransparent, FadeoutTransparency());

					((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderTexture2D(sTextureKey, Rectangle.Empty, oRect, 
						new Vector2(oRect.Width / 2f, oRect.Height / 2f), Angle, 
						nTransparency, false, oRenderSettings.BaseDrawColor.ToArgb());
				}
			}

			public void LevelUp()
			{
				m_nCountdownFromLevelUp = m_cLEVELUPGLARETIME;
			}

			/// <summary>
			/// The base entity has no hit regions, so HitTest finds nothing until a subclass
			/// supplies some.
			/// </summary>
			public virtual ArrayList GetRegions()
			{
				return new ArrayList();
			}

			/// <summary>
			/// Default collision handling changes nothing and returns true.
			/// </summary>
			public virtual bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
			{
				return true;
			}

			/// <summary>
			/// Applies thrust at an offset from the center of mass. nAngleFromCenter is the
			/// offset's direction relative to the facing, normalized. The cosine part of the thrust
			/// pushes velocity along that direction. The sine part, scaled by 0.1 and divided by
			/// the offset length, becomes spin subtracted from AngularMomentum.
			/// </summary>
			public void ApplyThrust(Vector2 vOffsetFromCenterOfEntitysMass, double nAngle, double nThrustAmount)
			{
				double nAcceleration = nThrustAmount / Mass;

				Vector2 vOffsetFromCenter = vOffsetFromCenterOfEntitysMass;
				double nAngleFromCenter = DSMath.CalculateRadAngle(0, 0, vOffsetFromCenter.X, vOffsetFromCenter.Y) - Angle;
				nAngleFromCenter = DSMath.NormalizeRadAngle(nAngleFromCenter);			

				//Calculate acceleration in X axis and factor it in
				double nXAcceleration = Math.Cos(nAngle + nAngleFromCenter + (Math.PI /2)) * nAcceleration;
				Vel = new Vector2((float)(Vel.X -  (Math.Cos(nAngleFromCenter) * nXAcceleration)), (float)(Vel.Y - (Math.Sin(nAngleFromCenter) * nXAcceleration)));
				
				//Make entity spin
				double nAdjustedThrust = Math.Sin(nAngle + nAngleFromCenter + (Math.PI /2)) * nAcceleration * 0.1;
				double nAngularAcceleration = nAdjustedThrust / vOffsetFromCenterOfEntitysMass.Length();
				// A zero offset would divide by zero above, so thrust applied at the center never
				// spins the entity.
				if (vOffsetFromCenterOfEntitysMass.Length() == 0)
					{ nAngularAcceleration = 0; }
				
				//Check to see if the entity would spin too fast if their angular momentum is in the same direction
				if (DSMath.Sign(nAngularAcceleration) == DSMath.Sign(AngularMomentum) && nAngularAcceleration != 0 && AngularMomentum != 0)
				{
					// When the added spin has the same sign as the current spin, part of the
					// thrust also goes into linear velocity. The factor is current over added
					// spin, capped at 1; momentum 0.5 against added 1 gives 0.5.
					double nPercOfMax = DSMisc.Min(1f, Math.Abs(AngularMomentum) / Math.Abs(nAngularAcceleration));
					Vel = new Vector2((float)(Vel.X - (Math.Cos(nAngleFromCenter + (Math.PI /2)) * -nAdjustedThrust * 10 * nPercOfMax)),
						(float)(Vel.Y - (Math.Sin(nAngleFromCenter + (Math.PI /2)) * -nAdjustedThrust * 10 * nPercOfMax)));
				}
				
				AngularMomentum -= nAngularAcceleration;
			}

			/// <summary>
			/// Restarts both phases, and nTimeToShrink becomes the fraction's divisor. A zero
			/// shrink time with a positive stay time goes straight to zero scale.
			/// </summary>
			public void StartShrinkEeffect(double nTimeToShrink, double nTimeToStayShrunk)
			{
				m_nTimeToShrinkFull = nTimeToShrink;
				m_nTimeToShrink = nTimeToShrink;
				m_nTimeToStayShrunk = nTimeToStayShrunk;
			}

			/// <summary>
			/// Damage is cut by the Structure reductions, logged for rolling text with reduced and
			/// raw amounts, and subtracted from StructurePoints. The return is the raw amount minus
			/// the reduced damage, capped at the points left; raw 20, reduced 12 and 30 points
			/// returns 8 and leaves 18. Death fires only below zero, not at exactly zero, and only
			/// once.
			/// </summary>
			public virtual double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
			{
				double nDamageDone = 0;
				double nDamageReduced = 0;

				nDamageReduced = ReduceDamage(nAmount);
				AccrueDamageRollingText(oDamageWhere.ConvertToPointLocation(), nDamageReduced, nAmount);

				nDamageDone = nAmount - DSMisc.Min(nDamageReduced, StructurePoints);
				StructurePoints -= nDamageReduced;				
				if (StructurePoints < 0 && !IsDead)
				{
					IsDead = true;
					HandleEntityDeath(oSession, oEntityDealingDamage);
				}

				return nDamageDone;
			}

			/// <summary>
			/// On the server, every entity in the same zone owned by the killer's socket that can
			/// pick up items gets EXPValue, by network message and in the session. A positive
			/// LootID drops floating loot at Pos when the killer has a socket. The entity is then
			/// transmitted whether or not this is the server.
			/// </summary>
			public virtual void HandleEntityDeath(Session oSession, Entity oEntityDealingDamage)
			{
				//Give the player who killed this entity exp for doing so IF it is on the server
				if (Globals.Inst().IAmTheServer && EXPValue > 0)
				{
					foreach (Entity oEnt in oSession.GetEntitysInMyZone(this).Values)
					{
						if (oEnt.OwnerSocketID == oEntityDealingDamage.OwnerSocketID && oEnt.CanPickUpItems)
						{
							NetMsg.Send_EntityReceivesEXP(Globals.Inst().GameEngine.DirectPlay, oEnt, EXPValue);
							oSession.GiveExpToEntity(oEnt, EXPValue);
						}
					}
				}
				
				if (Globals.Inst().IAmTheServer && LootID > 0 && oEntityDealingDamage.OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED)
				{
					oSession.CreateFloatingLoot(MostUpToDateLoc.ZoneID.ToString(), Pos, LootID);
				}
				oSession.TransmitEntity(this, true);
			}

			/// <summary>
			/// Returns the first region from GetRegions whose hit test against oTestRegion is not
			/// empty, or null when none hit.
			/// </summary>
			public virtual Region HitTest(Region oTestRegion)
			{
				Region oRegion = null;
				Region oHitRegion = null;
				Region oHitRegionWasNull = null;
				ArrayList oEntityRegions = GetRegions();

				for (int t = 0; t < oEntityRegions.Count; t++)
				{
					oRegion = (Region)oEntityRegions[t];
					oHitRegion = oRegion.HitTest(oTestRegion);
					if (!Region.IsEmpty(oHitRegion))
					{
						oHitRegionWasNull = oHitRegion;
						break;
					}
				}
				return oHitRegionWasNull;
			}

			public virtual void KeyProcess(Session oSession, Key oKey, bool bPressed)
			{
				return;
			}
			
			/// <summary>
			/// Gathers hits into one pending rolling-text entry and ignores calls where both
			/// amounts are zero or below. A hit replaces the totals when nothing is pending or it
			/// lands more than 50 units from the stored spot. Otherwise it adds to the totals and
			/// moves only the last-hit time. An empty position always joins a pending entry.
			/// </summary>
			public void AccrueDamageRollingText(Vector2 vDamagePos, double nDamageToAccrue, double nDamageDone)
			{
				double nAppTime = Globals.Inst().GameEngine.AppTime;

				if (nDamageToAccrue > 0 || nDamageDone > 0)
				{
					if (!m_bDamageHasBeenAccrued || 
						(vDamagePos != Vector2.Empty && DSMisc.Distance(vDamagePos.X, vDamagePos.Y, m_vDamageAcrruedLocation.X, m_vDamageAcrruedLocation.Y) > 50))
					{
						m_nDamageAccrued = nDamageToAccrue;
						m_nDamageDone = nDamageDone;
						m_vDamageAcrruedLocation = vDamagePos;
						m_nAppTimeDamageStartedAccruing = nAppTime;
						m_nAppTimeOfLastDamageAccruing = nAppTime;
					}
					else
					{
						m_nAppTimeOfLastDamageAccruing = nAppTime;
						m_nDamageAccrued += nDamageToAccrue;
						m_nDamageDone += nDamageDone;
					}
		
					m_bDamageHasBeenAccrued = true;
				}
			}

			/// <summary>
			/// Calls made while already fading are ignored, so the first duration stands.
			/// </summary>
			public void StartFadeout(double nTimeToFadeOut)
			{
				if (!m_bFadingOut)
				{
					m_bFadingOut = true;
					m_nTimeFadeStarted = TotalElapsedTime;
					m_nTimeToFadeOut = nTimeToFadeOut;
				}
			}

			/// <summary>
			/// Fraction of the fade elapsed, 0 when not fading; 1 s into a 4 s fade gives 0.25.
			/// </summary>
			public double FadeoutTransparency()
			{
				double nRetVal = 0;

				if (m_bFadingOut)
				{ nRetVal = (TotalElapsedTime - m_nTimeFadeStarted) / m_nTimeToFadeOut; }
				else
				{ nRetVal = 0; }

				return nRetVal;
			}

			/// <summary>
			/// Default seconds between lite network sends; full sends default to 10.
			/// </summary>
			public virtual double DelayBetweenLiteSends()
			{
				return 1;
			}

			public virtual double DelayBetweenFullSends()
			{
				return 10;
			}

			public virtual void NetworkMessageReceived(Session oSession, long nMessageType, string sMessage)
			{
				return;
			}


			/// <summary>
			/// Only these values travel; timers, damage accrual, temporary properties, loot and EXP
			/// value stay local. Structure fields are nested under the Base slot, and the entity
			/// type is stored as a 64-bit integer.
			/// </summary>
			public override DSSerialize Serialize(Session oSession)
			{
				DSSerialize oRetVal = new DSSerialize();

				oRetVal.Set((int)enumEntSerialOrder.Location, m_oLocation.Serialize());
				oRetVal.Set((int)enumEntSerialOrder.PKey, m_oPKey.Serialize());
				oRetVal.Set((int)enumEntSerialOrder.TotalElapsedTime, m_nTotalElapsedTime);
				oRetVal.Set((int)enumEntSerialOrder.IsDead, IsDead);
				oRetVal.Set((int)enumEntSerialOrder.Base, base.Serialize(oSession));

				oRetVal.Set((int)enumEntSerialOrder.OwnerSocketID, m_nOwnerSocketID);
				oRetVal.Set((int)enumEntSerialOrder.RecoilAfterCollision, m_bRecoilsAfterCollision);
				oRetVal.Set((int)enumEntSerialOrder.CollidesWithOtherEntitys, m_bCollidesWithOtherEntitys);
				oRetVal.Set((int)enumEntSerialOrder.EXP, m_nEXP);
				oRetVal.Set((int)enumEntSerialOrder.EntityType, Convert.ToInt64(m_nEntityType));
				oRetVal.Set((int)enumEntSerialOrder.CanPickUpItems, m_bCanPickUpItems);
				oRetVal.Set((int)enumEntSerialOrder.IsWaveEntity, m_bIsWaveEntity);
				return oRetVal;
			}

			/// <summary>
			/// Reads the same slots back into existing objects. EXP goes through its property, so
			/// Session.GetLevelInfo updates the level fields.
			/// </summary>
			public override void DeSerialize(Session oSession, DSSerialize oSerialize)
			{
				m_oLocation.DeSerialize((DSSerialize)oSerialize.Get((int)enumEntSerialOrder.Location));
				m_oPKey.DeSerialize((DSSerialize)oSerialize.Get((int)enumEntSerialOrder.PKey));
				m_nTotalElapsedTime = oSerialize.GetDouble((int)enumEntSerialOrder.TotalElapsedTime);
				IsDead = oSerialize.GetBool((int)enumEntSerialOrder.IsDead);
				base.DeSerialize(oSession, (DSSerialize)oSerialize.Get((int)enumEntSerialOrder.Base));

				m_nOwnerSocketID = oSerialize.GetLong((int)enumEntSerialOrder.OwnerSocketID);
				m_bRecoilsAfterCollision = oSerialize.GetBool((int)enumEntSerialOrder.RecoilAfterCollision);
				m_bCollidesWithOtherEntitys = oSerialize.GetBool((int)enumEntSerialOrder.CollidesWithOtherEntitys);
				EXP = oSerialize.GetLong((int)enumEntSerialOrder.EXP);
				m_nEntityType = (enumEntityType)(int)oSerialize.GetLong((int)enumEntSerialOrder.EntityType);
				m_bCanPickUpItems = oSerialize.GetBool((int)enumEntSerialOrder.CanPickUpItems);
				m_bIsWaveEntity = oSerialize.GetBool((int)enumEntSerialOrder.IsWaveEntity);
			}

			/// <summary>
			/// Stamps the change with the current app time; several entries for one property stack
			/// additively.
			/// </summary>
			public void AddTemporaryProperty(enumEntProperties nProperty, double nChange, double nDuration)
			{
				TemporaryPropertyChange oPropChange = null;
				
				oPropChange = new TemporaryPropertyChange();
				oPropChange.StartTime = Globals.Inst().GameEngine.AppTime;
				oPropChange.Property = nProperty;
				oPropChange.Change = nChange;
				oPropChange.Duration = nDuration;

				m_oTempProperties.Add(oPropChange);
			}

			/// <summary>
			/// Always recomputes through CalculatePropertyTotal, then records the value and app
			/// time. The property must be below LastItem to index the arrays.
			/// </summary>
			public double GetPropertyTotal(enumEntProperties nPropertyToGet)
			{
				double nRetVal = 0;

				nRetVal = CalculatePropertyTotal(nPropertyToGet);
				
				m_naCEPropertyTotals[(int)nPropertyToGet] = nRetVal;
				m_daCEPropertyTotalsLastUpdate[(int)nPropertyToGet] = Globals.Inst().GameEngine.AppTime;

				return nRetVal;
			}

			/// <summary>
			/// For Structure_Mass the sum starts from the Structure mass; every other property
			/// starts from zero, then active temporary changes are added.
			/// </summary>
			public virtual double CalculatePropertyTotal(enumEntProperties nPropertyToGet)
			{
				TemporaryPropertyChange oTemporaryPropertyChange = null;
				double nRetVal = 0;

				if (nPropertyToGet == enumEntProperties.Structure_Mass)
				{ nRetVal += base.Mass; }

				for (int t = 0; t <  m_oTempProperties.Count; t++)
				{
					if (t > m_oTempProperties.Count)
						{ break;}
					
					oTemporaryPropertyChange = (TemporaryPropertyChange)m_oTempProperties[t];
					if (oTemporaryPropertyChange.Property == nPropertyToGet)
					{ nRetVal += oTemporaryPropertyChange.Change; }
					
				}
				return nRetVal;
			}

		//===== Public properties =====
			public Microsoft.DirectX.Vector2 Pos
			{
				// Pos, Vel, AngularMomentum and Angle act on the local Location only, never on
				// ServerLocation.
				get {return m_oLocation.Pos;}
				set{m_oLocation.Pos = value;}
			}

			public Microsoft.DirectX.Vector2 Vel
			{
				get { return m_oLocation.Vel; }
				set {m_oLocation.Vel = value;}
			}

			public double AngularMomentum
			{
				get { return m_oLocation.AngularMomentum; }
				set { m_oLocation.AngularMomentum = value; }
			}


			public double Angle
			{
				get {return m_oLocation.Angle;}
				// Setting normalizes the angle through DSMath before storing it.
				set {m_oLocation.Angle = DSMath.NormalizeRadAngle(value);}
			}

			public string PKey
			{
				get { return m_oPKey.ToString(); }
			}

			public DSNetPKey PKeyObject
			{
				get { return m_oPKey; }
				set { m_oPKey = value; }
			}

			public double TotalElapsedTime
			{
				get { return m_nTotalElapsedTime; }
				set {m_nTotalElapsedTime = value;}
			}

			public bool IsDead
			{
				get { return m_bIsDead; }
				set
				{
					if (m_bIsDead == true && value == false)
					{ m_bIsDead = value; }
					m_bIsDead = value;
				}
			} 

			public long OwnerSocketID
			{
				get { return m_nOwnerSocketID; }
				set { m_nOwnerSocketID = value; }
			}

			public double TimeSinceLastLiteSend
			{
				get { return m_nTimeSinceLastLiteSend; }
				set { m_nTimeSinceLastLiteSend = value; }
			}

			public double TimeSinceLastFullSend
			{
				get { return m_nTimeSinceLastFullSend; }
				set { m_nTimeSinceLastFullSend = value; }
			}

			public Location Location
			{
				get { return m_oLocation; }
				set { m_oLocation = value; }
			}

			public Location ServerLocation
			{
				get { return m_oServerLocation; }
				set { m_oServerLocation = value; }
			}

			public Location LastServerLocation
			{
				get { return m_oLastServerLocation; }
				set { m_oLastServerLocation = value; }
			}

			public double TimeHasBeenDead
			{
				get { return m_nTimeHasBeenDead; }
				set { m_nTimeHasBeenDead = value; }
			}

			public double TimeSinceLastCollision
			{
				get { return m_nTimeSinceLastCollision; }
				set { m_nTimeSinceLastCollision = value; }
			}

			public bool CollidesWithOtherEntitys
			{
				get { return m_bCollidesWithOtherEntitys; }
				set { m_bCollidesWithOtherEntitys = value; }				
			}

			public bool RecoilsAfterCollision
			{
				get { return m_bRecoilsAfterCollision; }
				set { m_bRecoilsAfterCollision = value; }				
			}

			public bool IsInPlay
			{
				get { return m_bIsInPlay; }
				set { m_bIsInPlay = value; }
			}

			/// <summary>
			/// ServerLocation when assigned, otherwise the local Location; loot drops and the
			/// max-velocity getters read it.
			/// </summary>
			public Location MostUpToDateLoc
			{
				get
				{
					if (ServerLocation == null)
					{ return Location; }
					return ServerLocation;
				}
			}

			/// <summary>
			/// Reads from the most up-to-date location but writes to both copies, so they share one
			/// limit.
			/// </summary>
			public virtual double MaxVelocity
			{
				get { return MostUpToDateLoc.MaxVelocity; }
				set
				{
					Location.MaxVelocity = value;
					if (ServerLocation != null)
					{ ServerLocation.MaxVelocity = value; }
				}
			}

			public double MaxAngularVelocity
			{
				get { return MostUpToDateLoc.MaxAngularVelocity; }
				set 
				{ 
					Location.MaxAngularVelocity = value;
					if (ServerLocation != null)
					{ ServerLocation.MaxAngularVelocity = value; }
				}
			}

			public bool IsVisible
			{
				get { return m_bIsVisible; }
				set { m_bIsVisible = value; }
			}

			public long EXP
			{
				get { return m_nEXP; }
				set 
				{
					// GetLevelInfo fills the level id, next-level threshold and traits by ref
					// before the new value is stored.
					Session.GetLevelInfo(value, ref m_nLevelID, ref m_nNextLevelEXP, ref m_oLevelSpecialTraits);
					m_nEXP = value;
				}
			}

			public long LevelID
			{
				get { return m_nLevelID; }
			}

			public ArrayList LevelSpecialTraits
			{
				get { return m_oLevelSpecialTraits; }
			}

			public long NextLevelEXP
			{
				get { return m_nNextLevelEXP; }
			}

			public virtual long EXPValue
			{
				get { return m_nEXPValue; }
				set { m_nEXPValue = value; }
			}

			public enumEntityType EntityType
			{
				get { return m_nEntityType; }
				set { m_nEntityType = value; }
			}

			public bool SuperMass
			{
				get
				{
					bool bRetVal = false;
					// True only for SuperMass itself or a class deriving directly from it; deeper
					// subclasses are not matched.
					if (GetType() == typeof(SuperMass) || GetType().BaseType == typeof(SuperMass))
					{
						bRetVal = true;
					}
					return bRetVal;
				}
			}

			public bool CanPickUpItems
			{
				get { return m_bCanPickUpItems; }
				set { m_bCanPickUpItems = value; }
			}

			public int LootID
			{
				get { return m_nLootID; }
				set { m_nLootID = value; }
			}

			public virtual string Name
			{
				get { return string.Empty; }
			}

			public bool IsWaveEntity
			{
				get { return m_bIsWaveEntity; }
				set { m_bIsWaveEntity = value; }
			}
	}
}
