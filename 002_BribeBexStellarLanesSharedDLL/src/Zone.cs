/*
 * Holds the entities of one area of the game world and advances them by the elapsed time. Advance
 * moves every in-play entity; on the server it also sends lite and full network updates and
 * removes dead entities, then runs a pairwise collision pass. Colliding pairs are handed to each
 * entity's own Collision method and recorded in m_oRecentCollisions, so repeats within five
 * seconds are recognised. Serialize and DeSerialize move the zone key, entities, position and name
 * to and from a DSSerialize string, storing each entity as a type-name and data pair. Entities
 * flagged SuperMass are also kept in a second list that GetGravitationalPull reads.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using IxtaLia;
using BribeBex.StellarLanes.SharedDLL;

namespace BribeBex.StellarLanes.SharedDLL
{
	#region Zone class

	public class Zone
	{
		#region Construction

		/// <summary>
		/// Gives the zone a randomly numbered display name and a fresh primary key; DeSerialize
		/// later overwrites both from the data.
		/// </summary>
		public Zone()
		{
			m_sName = "Zone " + DSMisc.GetRnd(1, 10000);
			m_oPKey = Globals.Inst().PrimaryKey.GetNewPrimarykey();
		}

		#endregion

		#region Member functions
		
		/// <summary>
		/// Only entities with IsInPlay set are advanced, sent or checked for removal.
		/// </summary>
		public void Advance(Session oSession, double nElapsedTime)
		{
			DSNetworkPlayer oPlayer = null;
			Entity oEntity = null;

			for (int i = 0; i < m_oEntitys.Count; i++)
			{
				oEntity = m_oEntitys.Values[i];
				if (oEntity.IsInPlay)
				{
					oEntity.Advance(oSession, nElapsedTime);

					#region Server only
					if (Globals.Inst().IAmTheServer)
					{
						// The lite and full checks are independent, so one call can send both
						// kinds of update for the same entity.
						if (oEntity.TimeSinceLastLiteSend > oEntity.DelayBetweenLiteSends()) 
						{
							oSession.TransmitEntity(oEntity, false);
						}
						if (oEntity.TimeSinceLastFullSend > oEntity.DelayBetweenFullSends()) 
						{
							oSession.TransmitEntity(oEntity, true);
						}

						#region Remove dead objects

						// Dead entities owned by a player are respawned once dead more than 6
						// seconds; ownerless ones are removed once dead more than 15. An owned
						// entity dead for 10 seconds is respawned, while an ownerless one dead for
						// 10 seconds stays. An owned entity dead for 4 seconds matches neither
						// branch.
						if (oEntity.IsDead)
						{
							if (oEntity.OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED &&
								oEntity.TimeHasBeenDead > 6)
							{
								// a player has been dead for too long, we will respawn him

								// first we find the player who controls this entity
								// this pkey should match the players id
								oPlayer = ((DSNetworkWrapper)Globals.Inst().GameEngine.DirectPlay).GetPlayer(oEntity.OwnerSocketID);

								// post the entity one last time to the client
								// so he can finish displaying his death explosion
								NetMsg.Send_EntityUpdate(Globals.Inst().GameEngine.DirectPlay, 
									oPlayer, 
									oSession, 
									oEntity);

								// tell him that we are respawning him
								NetMsg.Send_Respawn(Globals.Inst().GameEngine.DirectPlay,
									oEntity.OwnerSocketID);

								oEntity.OwnerSocketID = MiscConstants.m_cNOSOCKETIDASSIGNED;
								oSession.RemoveEntity(oEntity);
							}
							else
							{
								if (oEntity.OwnerSocketID == MiscConstants.m_cNOSOCKETIDASSIGNED &&
									oEntity.TimeHasBeenDead > 15)
								{
									// no player is controlling this ship
									// so just delete it from the game
									oSession.RemoveEntity(oEntity);
								}
							}
						}

						#endregion
					}

					#endregion
				}
			}

			// Collisions are checked after the movement loop, so hit tests use the positions this
			// call just produced.
			this.CollisionCheck(oSession, nElapsedTime);
		}

		/// <summary>
		/// Returns the string version of this Zone class
		/// </summary>
		public string Serialize(Session oSession)
		{
			// Field order is the key, the entity list, X, Y, then the name. Each entity adds two
			// list items: its class name followed by its own serialized data. DeSerialize reads
			// the list back in steps of two on the basis of this pairing.
			string sReturnValue = "";
			DSSerialize oToSerialize = new DSSerialize();

			oToSerialize.Set((int)enumZone.PKey, m_oPKey.Serialize());

			// Entitys
			oToSerialize.SetList((int)enumZone.Entitys);
			// go through each entity and add it to the list
			foreach (Entity oEntity in this.m_oEntitys.Values)
			{
				// entity type
				oToSerialize.SetListItem((int)enumZone.Entitys,	oEntity.GetType().Name);
				// list data
				oToSerialize.SetListItem((int)enumZone.Entitys,	oEntity.Serialize(oSession));
			}

			// Pos
			oToSerialize.Set((int)enumZone.X, X);
			oToSerialize.Set((int)enumZone.Y, Y);

			// Name
			oToSerialize.Set((int)enumZone.Name, Name);

			sReturnValue = oToSerialize.Serialize();
			return sReturnValue;
		}

		/// <summary>
		/// Sets this Zone class to hold the values specified in the input parameter sZone
		/// </summary>
		/// <param name="sZone">The input parameter containing the Zone data in string form</param>
		public void DeSerialize(Session oSession, string sZone)
		{
			// Reads a string produced by Serialize. Entities not yet tracked are created and added
			// without a resend. Entities already tracked under the same key are updated in place,
			// except the local player's ship, whose local state is kept. The freshly built copy of
			// a known entity is not stored.
			int nIndex = 0;
			DSSerialize oSerialize = new DSSerialize();
			Assembly oAssembly = null;
			Type oType = null;
			ArrayList oEntitys = null;
			Entity oNewEntity = null;
			Entity oOldEntity = null;

			// pkey
			oSerialize.DeSerialize(sZone,  ref nIndex);
			m_oPKey.DeSerialize((DSSerialize)oSerialize.Get((int)enumZone.PKey));

			oEntitys = oSerialize.GetList((int)enumZone.Entitys);
			// Steps by two because each entity occupies a type-name item and a data item: items 0
			// and 1 are the first entity, items 2 and 3 the second.
			for ( int nSerializedEntity = 0 ; nSerializedEntity < oEntitys.Count; nSerializedEntity += 2)
			{
				oOldEntity = null;

				// load the entity
				oAssembly = Assembly.Load("StellarLanes");
				oType = oAssembly.GetType("BribeBex.StellarLanes.SharedDLL." + (string)oEntitys[nSerializedEntity]);
				if (oType == null || !typeof(Entity).IsAssignableFrom(oType))
				{
					throw new InvalidCastException("Serialized zone data names a type that is not an entity.");
				}
				oNewEntity = (Entity)Activator.CreateInstance(oType);
				// The new instance must be deserialized before the key check, because its PKey
				// comes from the data.
				oNewEntity.DeSerialize(oSession, (DSSerialize)oEntitys[nSerializedEntity+1]);

				if (!m_oEntitys.ContainsKey(oNewEntity.PKey))
				{
					// new entity, just start tracking it
					AddEntity(oSession, oNewEntity, false);
				}
				else
				{
					oOldEntity = (Entity)m_oEntitys[oNewEntity.PKey];
				}

				if ((oOldEntity != null))
				{
					// When OurShip is null, every existing entity is updated from the data.
					if (Globals.Inst().OurShip == null || Globals.Inst().OurShip.PKey != oOldEntity.PKey)
					{
						// this isn't our ship, so we assume that the server knows best
						oOldEntity.DeSerialize(oSession, (DSSerialize)oEntitys[nSerializedEntity+1]);
					}
				}
			}


			// Pos
			X = oSerialize.GetDouble((int)enumZone.X);
			Y = oSerialize.GetDouble((int)enumZone.Y);

			// Name
			Name = oSerialize.GetString((int)enumZone.Name);
		}

		public void RemoveEntity(Session oSession, Entity oDelEntity)
		{
			Entitys.Remove(oSession, oDelEntity);
		}

		/// <summary>
		/// Stamps the entity's location with this zone's key before adding it. A super-mass entity
		/// is also added to the second list, which is never asked to resend.
		/// </summary>
		public void AddEntity(Session oSession, Entity oNewEntity, bool bNewEntityNeedsToBeResent)
		{
			oNewEntity.Location.ZoneID = this.ZoneID;
			Entitys.Add(oSession, oNewEntity, bNewEntityNeedsToBeResent);
			if (oNewEntity.SuperMass)
			{
				SuperMassEntitys.Add(oSession, oNewEntity, false);
			}
		}

		/// <summary>
		/// Counts entities whose exact runtime type is Portal; subclasses of Portal are not
		/// counted.
		/// </summary>
		public int GetPortalCount()
		{
			int nCount = 0;

			foreach (Entity oEntity in this.Entitys.Values)
			{
				if (oEntity.GetType() == typeof(Portal))
				{
					nCount++;
				}
			}

			return nCount;
		}

		#region collision checking

		/// <summary>
		/// Tests every unordered pair once, because j starts at i + 1: four entities give six pairs
		/// and no self-test. Both entities must be in play, collide with other entities and share a
		/// zone key in their most up-to-date location. Each region of one is then hit-tested
		/// against each region of the other. Every overlapping region pair calls CollideShips, so
		/// one pair can collide several times in a pass.
		/// </summary>
		private void CollisionCheck(Session oSession, double nElapsedTime)
		{
			ArrayList oRegions		= null;
			ArrayList oRegions2		= null;
			Region oRegion			= null;
			Region oRegion2			= null;
			RegionPoint oCollisionRegion	= null;

			Entity oEntity			= null;
			Entity oEntity2			= null;
			try
			{
				for (int i = 0; i < m_oEntitys.Count; i++)
				{
					oEntity = m_oEntitys.Values[i];

					if (oEntity.IsInPlay)
					{
						for (int j = i + 1; j < m_oEntitys.Count; j++)
						{
							oEntity2 = m_oEntitys.Values[j];
							if (oEntity2.IsInPlay)
							{
								if ((oEntity.CollidesWithOtherEntitys == true) &&
									(oEntity2.CollidesWithOtherEntitys == true) &&
									(oEntity.MostUpToDateLoc.ZoneID == oEntity2.MostUpToDateLoc.ZoneID))
								{
									oRegions = oEntity.GetRegions();
									oRegions2 = oEntity2.GetRegions();

									for (int nRegionNum = 0; nRegionNum < oRegions.Count; nRegionNum++)
									{
										for (int nRegionNum2 = 0; nRegionNum2 < oRegions2.Count; nRegionNum2++)
										{
											oRegion = (Region)oRegions[nRegionNum];
											oRegion2 = (Region)oRegions2[nRegionNum2];
											oCollisionRegion = oRegion.HitTest(oRegion2);
											if (oCollisionRegion != null)
											{
												CollideShips(	oSession,
													oEntity,
													oEntity2, 
													nElapsedTime, 
													oCollisionRegion);
											}
										}
									}
								}
							}
						}
					}
				}
			} catch (Exception oErr)
			{
				// An exception abandons the remaining pairs for this pass. It is reported rather
				// than rethrown, so Advance still returns normally.
				DSMisc.ShowErrors(oErr);
			}
		}

		/// <summary>
		/// Records a new collision only when both entities recoil and no record for the pair from
		/// the last five seconds exists, then lets each entity react to the other. On the server,
		/// if both reactions ask for a resend, each entity whose collision timer is above 0.2
		/// seconds and which this zone still holds gets a full transmit and a timer reset.
		/// </summary>
		private void CollideShips(Session oSession, Entity oEntity1, Entity oEntity2, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			bool bResend1 = false;
			bool bResend2 = false;

			CollisionInstance oCollisionInstance1 = null;
			CollisionInstance oCollisionInstance2 = null;

			// check if these two enties are already colliding
			oCollisionInstance1 = CheckForTheTimeOfTheLastCollisionBetweenTheseTwoEntities(oEntity1, oEntity2);
			if (oEntity1.RecoilsAfterCollision && 
				oEntity2.RecoilsAfterCollision &&
				oCollisionInstance1 == null)
			{
				oCollisionInstance2 = new CollisionInstance(oEntity1, oEntity2, Globals.Inst().GameEngine.AppTime);
				m_oRecentCollisions.Add(oCollisionInstance2);
			}

			// Both Collision calls run whatever the first returns, and each entity receives the
			// other as its partner.
			bResend1 = oEntity1.Collision(oSession, oEntity2, nElapsedTime, oCollisionRegion);
			bResend2 = oEntity2.Collision(oSession, oEntity1, nElapsedTime, oCollisionRegion);

			if (bResend1 == true && bResend2 == true && Globals.Inst().IAmTheServer == true)
			{
				if ((oEntity1.TimeSinceLastCollision > 0.2 ||
					oEntity2.TimeSinceLastCollision > 0.2))
				{
					if (oEntity1.TimeSinceLastCollision > 0.2)
					{
						if (this.Entitys.ContainsKey(oEntity1.PKey))
						{
							oSession.TransmitEntity(oEntity1, true);
							oEntity1.TimeSinceLastCollision = 0;
						}
					}
					if (oEntity2.TimeSinceLastCollision > 0.2)
					{
						if (this.Entitys.ContainsKey(oEntity2.PKey))
						{
							oSession.TransmitEntity(oEntity2, true);
							oEntity2.TimeSinceLastCollision = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes post-collision velocities and returns them through the two ref parameters as
		/// new Locations built from the pre-collision ones; a super-mass entity keeps its old
		/// velocity. The speed for each entity comes from the summed momentum magnitudes. Entity 1
		/// gets its mass share divided by its own mass, and entity 2 gets twice the total divided
		/// by its mass. With masses 1 and 3 and speeds 2 and 1, the total is 5, giving speeds 1.25
		/// and about 3.33. Each speed is added along that entity's final angle with opposite signs
		/// for the two entities.
		/// </summary>
		private void ResolveCollisionVelocities(Region			oCollisionRegion, 
												Entity			oEntity1, 
												Entity			oEntity2, 
												Location		oEntity1PreCollisionLoc, 
												Location		oEntity2PreCollisionLoc, 
												ref Location	oEntity1PostCollisionLoc, 
												ref Location	oEntity2PostCollisionLoc)
		{
			double nNewMovementAngle1	= 0;
			double nNewMovementSpeed1	= 0;
			double nNewVelX1			= 0;
			double nNewVelY1			= 0;

			double nNewMovementAngle2	= 0;
			double nNewMovementSpeed2	= 0;
			double nNewVelX2			= 0;
			double nNewVelY2			= 0;

			double nVelDiffX				= oEntity2PreCollisionLoc.Vel.X - oEntity1PreCollisionLoc.Vel.X;
			double nVelDiffY				= oEntity2PreCollisionLoc.Vel.Y - oEntity1PreCollisionLoc.Vel.Y;
			double nRelativeVelocityAngle	= DSMath.CalculateRadAngle(0, 0, nVelDiffX, nVelDiffY);

			double nMass1				= oEntity1.Mass;
			double nMass2				= oEntity2.Mass;

			// this is the same for the two of them
			double nPostImpactMovement	= nMass1 * oEntity1PreCollisionLoc.Vel.Length() + nMass2 * oEntity2PreCollisionLoc.Vel.Length();
			double nSurfaceAngle		= 0;
			double nRegionX				= 0;
			double nRegionY				= 0;
			double nTestAngle			= 0;
			double nMovementAngle		= 0;
			double nAngleDiff			= 0;

			double nPercentageToUse		= 0;

			// The cast requires a RegionPoint; any other region type throws InvalidCastException.
			nRegionX	= ((RegionPoint)oCollisionRegion).Center.X;
			nRegionY	= ((RegionPoint)oCollisionRegion).Center.Y;

			// ship 1
			nNewMovementAngle1	= 0;
			nNewMovementSpeed1	= 0;


			double nDist = DSMisc.Distance(nRegionX,
											nRegionY,
											oEntity1PreCollisionLoc.Pos.X,
											oEntity1PreCollisionLoc.Pos.Y);
			if (nDist == 0)
			{
				nDist = 0.001;
			}
			
			nSurfaceAngle		= DSMath.CalculateRadAngle(
				oEntity1PreCollisionLoc.Pos.X, 
				oEntity1PreCollisionLoc.Pos.Y, 
				oCollisionRegion.ConvertToPointLocation().X, 
				oCollisionRegion.ConvertToPointLocation().Y);

			nTestAngle			= nSurfaceAngle;
			nTestAngle			= DSMath.NormalizeRadAngle(nTestAngle + Math.PI / 2.0);
			double nTestAngle2	= DSMath.NormalizeRadAngle(nSurfaceAngle + Math.PI / 2.0);

			nMovementAngle		= DSMath.CalculateRadAngle(0, 0, oEntity1PreCollisionLoc.Vel.X, oEntity1PreCollisionLoc.Vel.Y);
			nAngleDiff			= DSMath.AngleRadDiff(nSurfaceAngle, nTestAngle);
			double nFinalAngle	= nTestAngle + nAngleDiff;
			nFinalAngle			= nMovementAngle + DSMath.AngleRadDiff(nSurfaceAngle, nAngleDiff) * 2;
			nFinalAngle			= DSMath.NormalizeRadAngle(nFinalAngle);

			nNewMovementAngle1	= nFinalAngle;
			double nResultantAngle = nPostImpactMovement * 2;
			
			nPercentageToUse = nMass1 / (nMass1 + nMass2);
			nResultantAngle = nPostImpactMovement * (nMass1 / (nMass1 + nMass2));

			nNewMovementSpeed1	= nResultantAngle / nMass1;

			nNewVelX1 = oEntity1PreCollisionLoc.Vel.X + Math.Cos(nFinalAngle) * -(nNewMovementSpeed1);
			nNewVelY1 = oEntity1PreCollisionLoc.Vel.Y - (Math.Sin(nFinalAngle) * -(nNewMovementSpeed1));



			// ship 2
			nNewMovementAngle2	= 0;
			nNewMovementSpeed2	= 0;
			nDist = DSMisc.Distance(nRegionX,
										nRegionY,
										oEntity2PreCollisionLoc.Pos.X,
										oEntity2PreCollisionLoc.Pos.Y);
			if (nDist == 0)
			{
				nDist = 0.001;
			}

			nSurfaceAngle = DSMath.CalculateRadAngle(
				oEntity2PreCollisionLoc.Pos.X, 
				oEntity2PreCollisionLoc.Pos.Y, 
				oCollisionRegion.ConvertToPointLocation().X, 
				oCollisionRegion.ConvertToPointLocation().Y);

			nTestAngle = nSurfaceAngle;
			nTestAngle = DSMath.NormalizeRadAngle(nTestAngle + Math.PI / 2.0);
			nTestAngle2 = DSMath.NormalizeRadAngle(nSurfaceAngle + Math.PI / 2.0);
			double nMovementAngle2	= DSMath.CalculateRadAngle(0, 0, oEntity2PreCollisionLoc.Vel.X, oEntity2PreCollisionLoc.Vel.Y);
			nAngleDiff = DSMath.AngleRadDiff(nSurfaceAngle, nTestAngle);
			nFinalAngle = nTestAngle - nAngleDiff;
			nFinalAngle = nMovementAngle2 + DSMath.AngleRadDiff(nSurfaceAngle, nAngleDiff) * 2;

			nResultantAngle = Math.Cos(nFinalAngle) * nPostImpactMovement * 2;
			nResultantAngle = Math.Abs(nResultantAngle);
			nResultantAngle = nPostImpactMovement * 2;

			nNewMovementAngle2	= nFinalAngle;

			nNewMovementSpeed2	= nResultantAngle / nMass2;

			nNewVelX2 = oEntity2PreCollisionLoc.Vel.X - Math.Cos(nFinalAngle) * -(nNewMovementSpeed2);
			nNewVelY2 = oEntity2PreCollisionLoc.Vel.Y + (Math.Sin(nFinalAngle) * -(nNewMovementSpeed2));



			// Only velocity is replaced on the new Location, and not at all when the entity is
			// super-mass.
			oEntity1PostCollisionLoc = new Location(oEntity1PreCollisionLoc);
			if (!oEntity1.SuperMass)
			{
				oEntity1PostCollisionLoc.Vel = new Microsoft.DirectX.Vector2((float)nNewVelX1, (float)nNewVelY1);
			}

			oEntity2PostCollisionLoc = new Location(oEntity2PreCollisionLoc);
			if (!oEntity2.SuperMass)
			{
				oEntity2PostCollisionLoc.Vel = new Vector2((float)nNewVelX2, (float)nNewVelY2);
			}
		}

		/// <summary>
		/// Scans every recorded collision. It deletes those more than five seconds old and steps
		/// the index back so the next record is not skipped. It returns the last unexpired record
		/// whose two entities match the given pair in either order, or null. With the app time at
		/// 12, a record from 6 is removed and one from 8 is kept.
		/// </summary>
		private CollisionInstance CheckForTheTimeOfTheLastCollisionBetweenTheseTwoEntities(Entity oEntity1, Entity oEntity2)
		{
			CollisionInstance oTest				= null;
			CollisionInstance oCollisionToReturn	= null;
			for (int i = 0; i < m_oRecentCollisions.Count; i++)
			{
				if (i >= m_oRecentCollisions.Count)
				{
					break;
				}

				oTest = (CollisionInstance)m_oRecentCollisions[i];

				if (Globals.Inst().GameEngine.AppTime - oTest.AppTimeOfCollision > 5)
				{
					// remove this recent collision
					m_oRecentCollisions.RemoveAt(i);
					i--;
				}
				else
				{
					if ((oTest.Entity1.PKey == oEntity1.PKey &&
						 oTest.Entity2.PKey == oEntity2.PKey) ||
						(oTest.Entity2.PKey == oEntity1.PKey &&
						 oTest.Entity1.PKey == oEntity2.PKey))
					{
						// these codes are already colliding
						oCollisionToReturn	= oTest;
					}
				}
			}

			return oCollisionToReturn;
		}

		/// <summary>
		/// this function basically prevents these two objects from overlapping
		/// if they do, then it restores them to the closest non-conflicting location
		/// </summary>
		private void ResolveGravityBleeding(Entity oEntity, Entity oPlanet)
		{
			// Casts every region of both entities to RegionCircle, so any other region type
			// throws. For each overlapping pair of circles, it sets the entity's position at
			// exactly the touching distance from the planet circle's center, along the line
			// between the two centers. With radii 3 and 5 and centers 4 apart, the position is set
			// 8 from the planet center in that direction.
			double nMinDistance			= 0;
			double nDistanceBetween		= 0;
			double nAngleBetween		= 0.0;
			ArrayList oRegionList1		= null;
			ArrayList oRegionList2		= null;
			RegionCircle oRegion			= null;
			RegionCircle oRegion2			= null;

			oRegionList1 = oEntity.GetRegions();
			oRegionList2 = oPlanet.GetRegions();

			for (int nRegionNum = 0; nRegionNum < oRegionList1.Count; nRegionNum++)
			{
				oRegion = (RegionCircle)oRegionList1[nRegionNum];
				for (int nRegionNum2 = 0; nRegionNum2 < oRegionList2.Count; nRegionNum2++)
				{
					oRegion2 = (RegionCircle)oRegionList2[nRegionNum2];

					nMinDistance = oRegion.Radius + oRegion2.Radius;
					nDistanceBetween = DSMath.Distance(oRegion.Center.X, oRegion.Center.Y, oRegion2.Center.X, oRegion2.Center.Y);

					if (nDistanceBetween < nMinDistance)
					{
						// the entity mesh is overlapping with the outer mesh
						// so we need to restore the ship back to the closes point
						// of non-overlap

						// i.e. the point which is minimum distance from the center mesh
						// of the planet (we find the angle between the entity and the region mesh center
						// then plot a point on the region that is minimum distance away from the region
						// in that direction)
						nAngleBetween = DSMath.CalculateRadAngle(oRegion2.Center.X, oRegion2.Center.Y, oRegion.Center.X, oRegion.Center.Y);

						oEntity.Pos = new Vector2(	(float)(oRegion2.Center.X + Math.Cos(nAngleBetween) * nMinDistance),
							(float)(oRegion2.Center.Y + Math.Sin(nAngleBetween) * nMinDistance));
					}
				}
			}
		}

		/// <summary>
		/// Sums a pull from each in-play super-mass entity along the angle from the mass to vPos.
		/// The force is mass times G over the square of three times the distance, times elapsed
		/// time. It is capped at the force the mass would exert at its MinRadius and dropped unless
		/// above 20. For mass 100 at distance 1000 with elapsed time 0.5, the force is about 27.8
		/// and is added; with elapsed time 0.1 it is about 5.6 and contributes nothing. Each entry
		/// is cast to SuperMass, so every entity in that list must be of that class.
		/// </summary>
		public Vector2 GetGravitationalPull(double nElapsedTime, Vector2 vPos)
		{
			double G							= 5E6;
			double nForce						= 0;
			double nDistance					= 0;
			double nMaxForce					= 0;
			double nAngle						= 0;
			Vector2 vGravity					= Vector2.Empty;

			foreach (SuperMass oSuperMass in this.SuperMassEntitys.Values)
			{
				if (oSuperMass.SuperMass && oSuperMass.IsInPlay)
				{
					// find the angle between the two
					nAngle = DSMath.CalculateRadAngle(	oSuperMass.Pos.X,
																oSuperMass.Pos.Y,
																vPos.X,
																vPos.Y);

					// find the X and Y vectors making up the distance
					nDistance = DSMath.Distance(oSuperMass.Pos, vPos) * 3;
					nForce = oSuperMass.Mass * G / (nDistance * nDistance) * nElapsedTime;

					// find the maximum force this object is capable of exerting on this location
					nMaxForce = oSuperMass.Mass * G / (oSuperMass.MinRadius * oSuperMass.MinRadius) * nElapsedTime;
					nMaxForce = DSMisc.Min(nForce, nMaxForce);

					if (nMaxForce > 20)
					{
						vGravity = new Vector2(vGravity.X + (float)(Math.Cos(nAngle) * nMaxForce),
							vGravity.Y + (float)(Math.Sin(nAngle) * nMaxForce));
					}
				}
			}

			return vGravity;
		}
		#endregion


		#endregion

		#region Member variables

		/// <summary>
		/// Primary key of this zone. ZoneID exposes the key object, and PKey exposes its string
		/// form, which is the key Zones files the zone under.
		/// </summary>
		private DSNetPKey m_oPKey;

		private double				m_nX				= 0;
		private double				m_nY				= 0;
		private string				m_sName				= String.Empty;

		/// <summary>
		/// Entities looked up by their PKey string and iterated by index in Advance and
		/// CollisionCheck.
		/// </summary>
		private Entitys				m_oEntitys			= new Entitys();
		/// <summary>
		/// Entities that had SuperMass set when added; read by GetGravitationalPull.
		/// </summary>
		private Entitys				m_oSuperMassEntitys	= new Entitys();

		/// <summary>
		/// CollisionInstance records, pruned to the last five seconds whenever CollideShips looks
		/// up a pair.
		/// </summary>
		private ArrayList			m_oRecentCollisions	= new ArrayList();

		#endregion

		#region Accessors

		public DSNetPKey ZoneID
		{
			get { return m_oPKey; }
		}

		public string PKey
		{
			get { return m_oPKey.ToString(); }
		}

		public double X
		{
			get { return m_nX; }
			set{ m_nX = value; }
		}

		public double Y
		{
			get { return m_nY; }
			set { m_nY = value; }
		}

		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		public Entitys Entitys
		{
			get { return m_oEntitys; }
		}

		public Entitys SuperMassEntitys
		{
			get { return m_oSuperMassEntitys; }
		}

		#endregion
	}

	#endregion
}
