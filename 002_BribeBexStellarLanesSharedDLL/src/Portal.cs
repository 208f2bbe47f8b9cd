/*
 * Runs a two-way portal entity that sends an entity touching it to a linked partner portal after a
 * timed sequence. Collision starts a transit record, and Advance counts each record down through
 * its stages: source flare, teleport and eject velocity, starfield reshuffle, then released
 * motion. Both portals record the user for 15 seconds, so an entity arriving at the partner does
 * not bounce straight back. On the client, Advance also swaps the portal's particle effect between
 * active and disabled while our own ship is in that recent list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Portal : Entity
	{
		private const double m_cMINEJECTVEL = 800.0;//initial m_oInitialVel will typically be zero, because you've been on the portal moving very slow, 
		//so if m_oInitialVel.Length is less than MINEJECTVEL, we should set its length to MINEJECTVEL

		private const double m_cTIMETILL_SOURCEFLARE = 3.0;
		private const double m_cTIMETILL_TRANSITION = 0.5;
		private const double m_cTIMETILL_MOTIONRESUMES = 0.5;
		/// <summary>
		/// Each transit counts down from this value, and stages fire as it drops below 1.0, below
		/// 0.5 and to zero. With 4.0 the source flare comes 3 seconds in, which matches
		/// m_cTIMETILL_SOURCEFLARE, the value Collision uses as the shrink duration.
		/// </summary>
		private const double m_cTIMETILL_TOTALTIME = 4.0;
		
		/// <summary>
		/// The portal's diameter; GetRegions uses X/2, so the collision circle has radius 5.
		/// </summary>
		private Vector2 m_vSize = new Vector2(10,10);


		//Server Vars
		private SLPortalEffect m_oPortalEffect;
		/// <summary>
		/// A null value means the portal is unlinked, so GetPartnerPortal returns null, Collision
		/// starts no transit and Render draws no label.
		/// </summary>
		private DSNetPKey m_oLinkedPortalEntityID;

		/// <summary>
		/// Records which effect variant the client is showing, so Advance swaps effects only when
		/// our ship enters or leaves m_oRecentUsers.
		/// </summary>
		private bool m_bShowingActive = true;
		private SortedList<string, RecentPortalUsers> m_oRecentUsers = new SortedList<string, RecentPortalUsers>();//key is entityid, value is class which holds variables about the entity (time since last use, etc).

		private List<TransitionInProgress> m_oUsersInTransit = new List<TransitionInProgress>();//entity classes, along with vars of how long its been in transit, etc.

		//************************************************************************************************************
		internal class RecentPortalUsers
		{
			/// <summary>
			/// AddRecentUser resets this to zero and AdvanceRecentUsers adds elapsed time to it;
			/// the entry is dropped once the value passes 15 seconds.
			/// </summary>
			public double m_nTimeSinceLastUse = 0.0;
			public Entity m_oEntity;

			public RecentPortalUsers(Entity oEntity)
			{
				m_oEntity = oEntity;
			}
		}
		//************************************************************************************************************
		internal class TransitionInProgress
		{			
			public Entity m_oEntityTransmitting;

			/// <summary>
			/// Holds the velocity captured at collision; the transmit stage raises it to at least
			/// m_cMINEJECTVEL, and it is applied when motion resumes.
			/// </summary>
			public Vector2 m_oInitialVel = new Vector2(0,0);
			public double m_nTimeIntoTransit = 0.0;
			public double m_nTimeTillEntityTransmits = 0.0;

			/// <summary>
			/// Each flag makes its stage fire once per transit.
			/// </summary>
			public bool m_bHaveLaunched_SourceFlare;
			public bool m_bHaveLaunched_Transmit, m_bHaveLaunched_StarsRandomized, m_bHaveLaunched_Motion;

			public TransitionInProgress()
			{
			}
		}
		//************************************************************************************************************
		public Portal() : base()
		{
			Mass = 5000.0;
			EntityType = enumEntityType.Astrological;
		}

		/// <summary>
		/// Ages the recent users, then steps every transit. Client-side effect handling comes last.
		/// </summary>
		public override void Advance(Session oSession, double nElapsedTime)
		{
			TransitionInProgress oTransitionInProgress = null;
			bool bISeemToBeInMyChronoArray = true;

			base.Advance(oSession, nElapsedTime);
			
			AdvanceRecentUsers(nElapsedTime);
			
			

			// Removing at nCntr and then decrementing it makes the next record, now shifted into
			// this index, get processed on the next pass.
			for (int nCntr = 0; nCntr < m_oUsersInTransit.Count; nCntr++)
			{
				oTransitionInProgress = (TransitionInProgress)m_oUsersInTransit[nCntr];

				if (nCntr >= m_oUsersInTransit.Count)	break;//if people have been added to m_oUsersInTransit in the update loop, don't wanna keep the same cntr

				if (oTransitionInProgress.m_nTimeTillEntityTransmits > 0.0)
				{
					oTransitionInProgress.m_nTimeTillEntityTransmits -= nElapsedTime;
					// The entity is pinned in place for the whole countdown; the check near the
					// end of this block repeats the pin until the motion stage runs.
					oTransitionInProgress.m_oEntityTransmitting.Vel = new Vector2(0,0);

					// Because this is an else-if chain, at most one stage fires per Advance call
					// and they fire in order. The transmit and star stages share the 0.5
					// threshold, so the stars are reshuffled one call after the teleport.
					if (oTransitionInProgress.m_nTimeTillEntityTransmits < 1.0 && 
						!oTransitionInProgress.m_bHaveLaunched_SourceFlare)
					{
						oTransitionInProgress.m_bHaveLaunched_SourceFlare = true;

						if (!Globals.Inst().IAmTheServer)
							SLPortalEffectSourceTransmit.StartPortalSourceTransmitEffect(oSession, Pos, Location.ZoneID.ToString());  
					}
					else if (oTransitionInProgress.m_nTimeTillEntityTransmits < 0.5 && 
						!oTransitionInProgress.m_bHaveLaunched_Transmit)
					{
						Portal oPartnerPortal = GetPartnerPortal(oSession);//must be valid
						oTransitionInProgress.m_bHaveLaunched_Transmit = true;  

						// The zone and position must be set before TransmitEntity and ChangeZone
						// so that both calls see the destination.
						oTransitionInProgress.m_oEntityTransmitting.Location.ZoneID = oPartnerPortal.Location.ZoneID;
						oTransitionInProgress.m_oEntityTransmitting.Location.Pos = oPartnerPortal.Location.Pos;

						oSession.TransmitEntity(oTransitionInProgress.m_oEntityTransmitting, false);
						oSession.ChangeZone(oTransitionInProgress.m_oEntityTransmitting);
						oSession.TransmitEntity(this, true);
						oSession.TransmitEntity(oPartnerPortal, true);
						
						// With zero velocity the angle is random: for an angle of 0 the result is
						// (800, 0).
						if (oTransitionInProgress.m_oInitialVel.Length() == 0.0)//don't want the ship stopped in the middle of the wormhole
						{
							double nRndAngle = DSMisc.GetRnd() * Math.PI * 2.0;
							oTransitionInProgress.m_oInitialVel = new Vector2((float)(Math.Cos(nRndAngle) * m_cMINEJECTVEL),
								(float)(Math.Sin(nRndAngle) * m_cMINEJECTVEL));
						}
						else if (oTransitionInProgress.m_oInitialVel.Length() < m_cMINEJECTVEL)
						{
							// Scales the velocity up while keeping its direction: a length of 200
							// is multiplied by 800/200 = 4, giving 800.
							oTransitionInProgress.m_oInitialVel *= (float)(m_cMINEJECTVEL / (double)oTransitionInProgress.m_oInitialVel.Length());
						}

						if (!Globals.Inst().IAmTheServer)
							SLPortalEffect.StartPortalDestTransmitEffect(oSession, oPartnerPortal.Pos, 
								oTransitionInProgress.m_oInitialVel, oPartnerPortal.Location.ZoneID.ToString());  
					}
					else if (oTransitionInProgress.m_nTimeTillEntityTransmits < 0.5 && 
						!oTransitionInProgress.m_bHaveLaunched_StarsRandomized)
					{
						oTransitionInProgress.m_bHaveLaunched_StarsRandomized = true;  

						// Reshuffles the stars only when the transiting entity is our own ship.
						if (oSession.Starscape != null && oTransitionInProgress.m_oEntityTransmitting == Globals.Inst().OurShip)
							oSession.Starscape.RandomizeStars();
					}
					else if (oTransitionInProgress.m_nTimeTillEntityTransmits <= 0.0 && !oTransitionInProgress.m_bHaveLaunched_Motion)
					{
						oTransitionInProgress.m_bHaveLaunched_Motion = true;

						oTransitionInProgress.m_oEntityTransmitting.Vel = oTransitionInProgress.m_oInitialVel;
					}

					if (!oTransitionInProgress.m_bHaveLaunched_Motion)
					{
						oTransitionInProgress.m_oEntityTransmitting.Vel = new Vector2(0,0);
					}
				}
				else
				{
					//time out over, entity already transmitted & everything.  This transit is over.
					m_oUsersInTransit.RemoveAt(nCntr);
					nCntr--;
				}
			}







			// The effects are visual only, so this part runs only on the client.
			if (!Globals.Inst().IAmTheServer)
			{
				if (Globals.Inst().MyZone.ZoneID == Location.ZoneID && m_oPortalEffect == null)
				{
					m_oPortalEffect = SLPortalEffect.StartPortalEffect(oSession, Location.Pos, Location.ZoneID.ToString(), true);  
					m_bShowingActive = true;
					// Pre-advances the new effect by 0.25 so it appears partly developed.
					m_oPortalEffect.Advance(0.25);
				}
				else if (Globals.Inst().MyZone.ZoneID != Location.ZoneID && m_oPortalEffect != null)
				{
					Globals.Inst().GameEngine.ParticleSystem.RemoveParticleManager(m_oPortalEffect.GUID);
					m_oPortalEffect = null;
				}

				if (m_oPortalEffect != null && !Globals.Inst().IAmTheServer && Globals.Inst().OurShip != null)
				{
					bISeemToBeInMyChronoArray = m_oRecentUsers.ContainsKey(Globals.Inst().OurShip.PKey); 

					if (m_bShowingActive)
					{
						if (bISeemToBeInMyChronoArray)//active showing, I'm in the m_oRecentUsers.  Remove the active, add the disabled.
						{
							m_bShowingActive = false;
							// Sets RunDown on the old effect and replaces it with the disabled
							// variant.
							m_oPortalEffect.RunDown = true;

							m_oPortalEffect = SLPortalEffect.StartPortalEffect(oSession, Location.Pos, 
								Location.ZoneID.ToString(), false);  
						}
					}
					else 
					{
						if (!m_bShowingActive && !bISeemToBeInMyChronoArray)
						{
							m_bShowingActive = true;
							m_oPortalEffect.RunDown = true;

							m_oPortalEffect = SLPortalEffect.StartPortalEffect(oSession, Location.Pos, 
								Location.ZoneID.ToString(), true);  
						}
					}
				}
			}


		}

		/// <summary>
		/// Draws the destination zone's name under the portal.
		/// </summary>
		public override void Render(RenderSettings oRenderSettings)
		{
			Portal oPartnerPortal = null;
			Zone oZone = null;

			Vector2 vPtOnScreen = Vector2.Empty;
			double nY = 0.0;
			string sPreText = String.Empty;

			base.Render(oRenderSettings);
			
			oPartnerPortal = GetPartnerPortal(Globals.Inst().Session);
			
			if (oPartnerPortal != null)
			{
				oZone = (Zone)Globals.Inst().Session.Zones[oPartnerPortal.Location.ZoneID.ToString()];

				sPreText = "Portal to: " + oZone.Name;

				vPtOnScreen = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, Pos);
				// Places the label 140 world units below the portal, scaled by zoom; at zoom 0.5
				// it sits 70 pixels down.
				nY = (int)(vPtOnScreen.Y + 140 * oRenderSettings.ZoomLevel);

				// Centres the text by assuming about 5 pixels per character: "Portal to: Sol" has
				// 14 characters, so it starts 35 pixels left of the portal.
				Globals.Inst().GameEngine.RenderText(vPtOnScreen.X - sPreText.Length/1.0 * 5 * .5, nY - 7, System.Drawing.Color.White, sPreText);
			}
			else
				sPreText = "Woa, error here.";
		}


		/// <summary>
		/// A single circle at the most up-to-date position is the portal's only collision region.
		/// </summary>
		public override ArrayList GetRegions()
		{
			ArrayList oRegions = new ArrayList();
			RegionCircle oRegion = null;


			oRegion = new RegionCircle(new Vector2(MostUpToDateLoc.Pos.X, MostUpToDateLoc.Pos.Y),
				m_vSize.X/2.0f);

			oRegions.Add(oRegion);
			return oRegions;
		}

		
		/// <summary>
		/// A transit starts only when a partner exists, the other entity is not a Portal, it has an
		/// owner socket, and it did not use this portal in the last 15 seconds.
		/// </summary>
		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			Portal oPartnerPortal = GetPartnerPortal(oSession);
			TransitionInProgress oTransitionInProgress = null;


			if (oPartnerPortal != null && oCollidedWith.GetType() != typeof(Portal) && 
				oCollidedWith.OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED &&
				!m_oRecentUsers.ContainsKey(oCollidedWith.PKey.ToString()))
			{
				Globals.PlaySound(SoundConstants.m_cPORTALTRANSIT, this.Location);
				// Recording the user on the partner too stops the arriving entity from triggering
				// the partner straight away.
				oPartnerPortal.AddRecentUser(oCollidedWith);

				this.AddRecentUser(oCollidedWith);

				oTransitionInProgress = new TransitionInProgress();
				oTransitionInProgress.m_oInitialVel = oCollidedWith.Vel;
				oTransitionInProgress.m_nTimeTillEntityTransmits = m_cTIMETILL_TOTALTIME;
				oTransitionInProgress.m_oEntityTransmitting = oCollidedWith;
				m_oUsersInTransit.Add(oTransitionInProgress);


				
				oCollidedWith.Vel = new Vector2(0,0);
				// Snaps the entity onto the portal centre and transmits that stopped state;
				// Advance keeps it stopped until release.
				oCollidedWith.Pos = Pos;

				oSession.TransmitEntity(oCollidedWith, false);

				oCollidedWith.StartShrinkEeffect(m_cTIMETILL_SOURCEFLARE, 1.0);
			}

			return false;
		}

		/// <summary>
		/// Returns null when the portal has no link or when the session lookup returns null.
		/// </summary>
		private Portal GetPartnerPortal(Session oSession)
		{
			Portal oLinkedPortal = null;

			if (m_oLinkedPortalEntityID != null)
				oLinkedPortal = (Portal)oSession.GetEntity(m_oLinkedPortalEntityID.ToString()); 

			return oLinkedPortal;
		}

		/// <summary>
		/// Returns the requested amount without changing any portal state.
		/// </summary>
		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			return nAmount;
		}

		/// <summary>
		/// A repeat use resets the entry's timer instead of adding a duplicate key.
		/// </summary>
		public void AddRecentUser(Entity oEntityWhoUsedMe)
		{
			RecentPortalUsers oRecentUser = null;
			
			if (!m_oRecentUsers.ContainsKey(oEntityWhoUsedMe.PKey))
			{
				m_oRecentUsers.Add(oEntityWhoUsedMe.PKey, new RecentPortalUsers(oEntityWhoUsedMe));
			}
			else
			{
				oRecentUser = (RecentPortalUsers)m_oRecentUsers[oEntityWhoUsedMe.PKey];
				oRecentUser.m_nTimeSinceLastUse = 0.0;//just been used again
			}
		}
		
		/// <summary>
		/// Adds elapsed time to each entry and removes those past 15 seconds. For example, an entry
		/// at 14.9 that receives 0.2 reaches 15.1 and is removed, and the decrement keeps the next
		/// entry from being skipped.
		/// </summary>
		private void AdvanceRecentUsers(double nElapsedTime)
		{
			RecentPortalUsers oRecentUser = null;

			for (int nCntr = 0; nCntr < m_oRecentUsers.Count; nCntr++)
			{
				if (nCntr >= m_oRecentUsers.Count)
					return;

				oRecentUser = (RecentPortalUsers)m_oRecentUsers.Values[nCntr];
				oRecentUser.m_nTimeSinceLastUse += nElapsedTime;

				if (oRecentUser.m_nTimeSinceLastUse > 15.0)
				{
					m_oRecentUsers.RemoveAt(nCntr);	
					nCntr--;
				}
			}
		}




		/// <summary>
		/// Slot 0 holds the base entity data and slot 1 the link key, which is written only when it
		/// is set.
		/// </summary>
		public override DSSerialize Serialize(Session oSession)
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0, base.Serialize(oSession) );
			if (m_oLinkedPortalEntityID != null)
				oSerialize.Set(1, m_oLinkedPortalEntityID.Serialize());		

			return oSerialize;
		}

		/// <summary>
		/// Mirrors Serialize: if slot 1 is absent the link is cleared, otherwise a new key is built
		/// and filled from slot 1.
		/// </summary>
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			if (oSerialize.Get(1) != null)
			{
				m_oLinkedPortalEntityID = new DSNetPKey(-1, -1);
				m_oLinkedPortalEntityID.DeSerialize((DSSerialize)oSerialize.Get(1)); 
			}
			else 
			{
				m_oLinkedPortalEntityID = null;
			}
		}


		public DSNetPKey LinkedPortalEntityID
		{
			get {return m_oLinkedPortalEntityID;}
			set {m_oLinkedPortalEntityID = value;}
		}


	}
}
