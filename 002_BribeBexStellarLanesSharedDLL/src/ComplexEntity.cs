/*
 * Builds a ship-like entity out of a keyed, sorted collection of chassis and forwards each frame's
 * advance, render, input, network and collision calls to every chassis in list order. One chassis
 * is kept as the base: it is the pivot for rotating world points and the root from which
 * connectivity is traced when deciding which chassis depend on another. Placement checks work on
 * two integer grids, a chassis grid (CGrid) and a module grid (MGrid), where rows run from 0
 * downward to negative values and chassis-local cells are found by subtracting each chassis's
 * XOffset/YOffset. Damage is split across the chassis that still have structure, most property
 * totals are summed over them, and a per-frame energy budget set in Advance is drawn down by
 * TakeEnergy before chassis reserves are tapped. Serialization stores the chassis as
 * type-name/data pairs plus the base chassis key, and the owning player's ship additionally draws
 * name and health bars for wave entities and portals.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{

	/// <summary>
	/// Every member that walks the chassis list uses index order of the sorted list, so "first
	/// chassis" below means the lowest key, not the first one added.
	/// </summary>
	public class ComplexEntity : Entity
	{
		#region Private members

		/// <summary>
		/// Energy produced this frame that TakeEnergy may still hand out; reset in Advance and
		/// reduced as it is taken.
		/// </summary>
		double m_nEnergyForRound = 0;
		/// <summary>
		/// Pivot for GetRotatedWorldPt and root of the attachment search in
		/// GetDependentChildrenOfChassis; both of those read its members without a null check.
		/// </summary>
		private Chassis m_oBaseChassis = null;
		private string m_sName = String.Empty;
		public int	m_nBaseHUDLevel = 1;
		/// <summary>
		/// Chassis keyed by their PKey.
		/// </summary>
		private DSSortedList m_oChasses = new DSSortedList();

		#endregion

		#region Construction/Destruction/Init/Render/Advance/GetRotated/KeyProcess

		public ComplexEntity()
		{
			CanPickUpItems = true;
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			Chassis oChassis = null;
			base.Advance (oSession, nElapsedTime);
			// Recomputed after base.Advance and before any chassis advances, so whatever draws
			// through TakeEnergy this frame sees a fresh budget and leftovers from the previous
			// frame are discarded; e.g. production 20 per second over 0.05 s gives a budget of 1.
			m_nEnergyForRound = GetPropertyTotal(enumEntProperties.Energy_Produced)*nElapsedTime;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.Advance(oSession, nElapsedTime);
			}
		}

		/// <summary>
		/// Unlike Render, the chassis are notified before the base entity here.
		/// </summary>
		public override void PreRenderRenderSettingsChange(RenderSettings oRenderSettings)
		{
			Chassis oChassis = null;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.PreRenderRenderSettingsChange(oRenderSettings);
			}
			base.PreRenderRenderSettingsChange (oRenderSettings);
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			Chassis oChassis = null;
			base.Render (oRenderSettings);
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.Render(oRenderSettings);
			}
			// The name and health overlay is drawn only on the HUD pass and only for the ship that
			// Globals reports as ours, so other complex entities never draw it.
			if (oRenderSettings.RenderType == enumRenderType.HUD && Globals.Inst().OurShip == this)
			{
				RenderHPBarHUD(oRenderSettings);
			}
		}

		/// <summary>
		/// Rotates a world point about the base chassis centre by the negative of the entity Angle.
		/// Y is negated before taking the angle so the math works with Y pointing up, then the sine
		/// term is multiplied by a negative distance to flip back to world Y. A point at distance
		/// 10 straight to the right of the centre with Angle set to π/2 comes back 10 units below
		/// the centre in world Y.
		/// </summary>
		public override Vector2 GetRotatedWorldPt(Vector2 vWorldPt)
		{
			Vector2	vReturnPt = Vector2.Empty;
			Vector2	vCenterWorldPt = Vector2.Empty;
			double	nRadAngleFromCenterToPt = 0, nDistFromCenterToPt = 0;

			//Angle vWorldPt is from the center
			vCenterWorldPt = m_oBaseChassis.GetCenterWorldPt();
			nRadAngleFromCenterToPt = DSMath.CalculateRadAngle(vCenterWorldPt.X, -vCenterWorldPt.Y, vWorldPt.X, -vWorldPt.Y);
			nDistFromCenterToPt = DSMath.Distance(vCenterWorldPt.X, vCenterWorldPt.Y, vWorldPt.X, vWorldPt.Y);

			//Recalc X & Y from our new angle
			vReturnPt = new Vector2((float)(Math.Cos(nRadAngleFromCenterToPt - Angle) * nDistFromCenterToPt + vCenterWorldPt.X), (float)(Math.Sin(nRadAngleFromCenterToPt - Angle) * -nDistFromCenterToPt + vCenterWorldPt.Y));
			return vReturnPt;
		}

		/// <summary>
		/// Only the chassis receive key events; the base Entity handler is not called.
		/// </summary>
		public override void KeyProcess(Session oSession, Key oKey, bool bPressed)
		{
			Chassis oChassis = null;

			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.KeyProcess(oSession, oKey, bPressed);
			}
		}

		public override void NetworkMessageReceived(Session oSession, long nMessageType, string sMessage)
		{
			Chassis oChassis = null;
			base.NetworkMessageReceived (oSession, nMessageType, sMessage);

			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.NetworkMessageReceived(oSession, nMessageType, sMessage);
			}
		}

		#endregion

		#region Chassis

		/// <summary>
		/// The first chassis added to an empty entity becomes the base; later additions leave the
		/// base alone. The chassis is pointed back at this entity before it is stored.
		/// </summary>
		public void AddChassis(Chassis oChassis)
		{
			if (m_oChasses.Count == 0)
			{
				m_oBaseChassis = oChassis;
			}
			oChassis.ParentEntity = this;
			m_oChasses.Add(oChassis.PKey, oChassis);
		}

		/// <summary>
		/// A replacement base is chosen before the chassis leaves the list: index 0, or index 1
		/// when index 0 is the one being removed. With only one chassis left the base becomes null.
		/// </summary>
		public void RemoveChassis(Chassis oChassis)
		{
			//Assign a new base chassis for our ship
			if (m_oBaseChassis == oChassis)
			{
				if (m_oChasses.Count > 1)
				{
					m_oBaseChassis = (Chassis)m_oChasses.GetByIndex(0);
					if (m_oBaseChassis == oChassis)
					{
						m_oBaseChassis = (Chassis)m_oChasses.GetByIndex(1);
					}
				}
				else
				{
					m_oBaseChassis = null;
				}
			}
			oChassis.ParentEntity = null;
			oChassis.UnAssign();
			m_oChasses.Remove(oChassis.PKey);
		}

		/// <summary>
		/// Coordinates are in entity CGrid space; each chassis is asked about the cell after its
		/// own offset is subtracted, and the first chassis reporting it in use ends the search.
		/// </summary>
		public virtual bool CGridIsInUse(int nXOffset, int nYOffset)
		{
			Chassis oChassis = null;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				if (oChassis.CGridIsInUse(nXOffset - oChassis.XOffset, nYOffset - oChassis.YOffset))
				{
					return true;
				}
			} 
			return false;
		}

		/// <summary>
		/// Same lookup as CGridIsInUse but returns the first chassis covering the cell, or null
		/// when none does.
		/// </summary>
		public Chassis GetChassisAtCGridLoc(int nCXOffset, int nCYOffset)
		{
			Chassis oReturnChassis = null;
			Chassis oChassisTest = null;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				if (oChassisTest.CGridIsInUse(nCXOffset - oChassisTest.XOffset, nCYOffset - oChassisTest.YOffset))
				{
					oReturnChassis = oChassisTest;
					break;
				}
			} 
			return oReturnChassis;
		}

		/// <summary>
		/// An empty entity accepts any chassis with no conflicts. Otherwise every occupied cell of
		/// the candidate that lands on an occupied entity cell is recorded in oaConflicts in the
		/// candidate's own coordinates, e.g. (1,-2), and any conflict makes the result false. With
		/// no overlap, placement still needs a connector of the candidate to be at the same spot
		/// as, or one step up, down, left or right of, one of the entity's connectors; diagonal
		/// neighbours do not count.
		/// </summary>
		public virtual bool CanChassisBePlaced(Chassis oChassis, int nCXOffset, int nCYOffset, ref ArrayList oaConflicts)
		{
			ArrayList oaOurCGridConnectors = null, oaPassedInCGridConnectors = null;
			bool bHadConflict = false, bHadMatch = false;
			Point oConflictPt = Point.Empty, oPassedInCGridPt = Point.Empty, oOurCGridPt = Point.Empty;
			int nOldX = 0, nOldY = 0;
			oaConflicts = new ArrayList();

			if (m_oChasses.Count == 0)
			{
				bHadConflict = false;
				bHadMatch = true;
			}
			else
			{
				//Go through each cgrid location and if it's filled and we're occupying a cgrid location, then you're an idiot gramps!
				for(int i = 0; i < oChassis.CGridWidth; i++)
				{
					for(int j = 0; j > (-oChassis.CGridHeight); j--)
					{
						if (oChassis.CGridIsInUse(i, j) && CGridIsInUse(nCXOffset + i, nCYOffset + j))
						{
							oConflictPt = new Point(i, j);
							oaConflicts.Add(oConflictPt);
							bHadConflict = true;
						}
					}
				}

				//Make sure we're connect via a connector
				if (!bHadConflict)
				{
					// The candidate's offsets are swapped to the proposed spot only long enough to
					// read its connectors in entity coordinates, then restored so the caller's
					// chassis is left unchanged.
					nOldX = oChassis.XOffset;
					nOldY = oChassis.YOffset;
					oChassis.XOffset = nCXOffset;
					oChassis.YOffset = nCYOffset;
					oaPassedInCGridConnectors = oChassis.GetCGridConnectors();
					oChassis.XOffset = nOldX;
					oChassis.YOffset = nOldY;
					oaOurCGridConnectors = GetCGridConnectors();
					for(int i = 0; i < oaPassedInCGridConnectors.Count && !bHadMatch; i++)
					{
						oPassedInCGridPt = (Point)oaPassedInCGridConnectors[i];
						for(int j = 0; j < oaOurCGridConnectors.Count; j++)
						{
							oOurCGridPt = (Point)oaOurCGridConnectors[j];
							if ((oOurCGridPt.X >= oPassedInCGridPt.X - 1 && oOurCGridPt.X <= oPassedInCGridPt.X + 1 && oOurCGridPt.Y == oPassedInCGridPt.Y) ||
								(oOurCGridPt.Y >= oPassedInCGridPt.Y - 1 && oOurCGridPt.Y <= oPassedInCGridPt.Y + 1 && oOurCGridPt.X == oPassedInCGridPt.X))
							{
								bHadMatch = true;
								break;
							}
						}

					}
				}
			}

			//Do boolean logic to return value
			if (!bHadConflict)
			{
				return bHadMatch;
			} 
			else
			{
				return false;
			}
		}

		/// <summary>
		/// An empty entity reports success with no chassis chosen. Otherwise each module cell that
		/// is used or demands a slot type is mapped to entity coordinates (i + nXOffset, j +
		/// nYOffset) and checked against every chassis. A chassis matches a cell when that cell is
		/// free on it and its allowed-type bits cover every required bit; for example a requirement
		/// of 6 against an allowance of 7 gives 7 &amp; 6 == 6. Conflicts are listed in
		/// module-local coordinates, and on success oChassis receives the first chassis that
		/// matched every checked cell.
		/// </summary>
		public virtual bool CanModuleBePlaced(Module oModule, int nXOffset, int nYOffset, 
											 ref ArrayList oaConflicts, ref Chassis oChassis)
		{
			DSSortedList oChassesToBeTested = new DSSortedList();
			DSSortedList oChassesTested = null;
			bool bHadConflict = false;
			bool bHadMatch = false;
			bool bRelaxTest = false;
			int nModuleMGridAttribute = 0, nChassisMGridAttribute = 0;
			Point oWCGridConflictPt = Point.Empty;
			Chassis oChassisTest = null;
			oaConflicts = new ArrayList();

			//If no chassis to hook up to, then just say it's legal which will cause a new chassis to be added
			if (m_oChasses.Count == 0)
			{
				bHadMatch = true;
			}
			else
			{
				// Candidate set that shrinks cell by cell to the chassis that satisfied all cells
				// seen so far.
				oChassesToBeTested = m_oChasses.Clone();

				//Go through each cgrid location and if it's filled and we're occupying a cgrid location, then you're an idiot gramps!
				for(int i = 0; i < oModule.MGridWidth; i++)
				{
					for(int j = 0; j > (-oModule.MGridHeight); j--)
					{
						nModuleMGridAttribute = (int)oModule.MGridTypeNeeded(i, j);
						// A cell is tested when the module uses it or when it needs a
						// particular slot type; an unused cell whose required type is enumNothing is
						// skipped.
						if (oModule.MGridIsInUse(i, j) || nModuleMGridAttribute != (int)enumMGridModuleTypeAllowed.enumNothing)
						{
							bHadMatch = false;
							bRelaxTest = false;
							oChassesTested = new DSSortedList();
							for(int x = 0; x < m_oChasses.Count; x++)
							{
								oChassisTest = (Chassis)m_oChasses.GetByIndex(x);
								nChassisMGridAttribute = (int)oChassisTest.MGridModuleTypeAllowed(i + nXOffset - oChassisTest.XOffset, j + nYOffset - oChassisTest.YOffset);

								// A cell needing a warp drive slot fails the whole placement as
								// soon as any chassis in the list lacks the warp drive bit at that
								// location, returning false with just that conflict recorded.
								if ((nModuleMGridAttribute & (int)enumMGridModuleTypeAllowed.enumWarpDrive) == (int)enumMGridModuleTypeAllowed.enumWarpDrive && 
									(nChassisMGridAttribute & (int)enumMGridModuleTypeAllowed.enumWarpDrive) != (int)enumMGridModuleTypeAllowed.enumWarpDrive)
								{
									oWCGridConflictPt = new Point(i, j);
									oaConflicts.Add(oWCGridConflictPt);
									bHadConflict = true;
									bRelaxTest = true; //Warp drive is warp drive no matter where you put it
									bHadMatch = false;
									return !(bHadConflict);
								}
							
								// Only chassis still in the candidate set can match, which is what
								// narrows the set across cells.
								if (oChassesToBeTested.ContainsKey(oChassisTest.PKey))
								{
									if (!oChassisTest.MGridIsInUse(i + nXOffset - oChassisTest.XOffset, j + nYOffset - oChassisTest.YOffset) 
										&& (nChassisMGridAttribute & nModuleMGridAttribute) == nModuleMGridAttribute)
									{
										bHadMatch = true;
										oChassesTested.Add(oChassisTest.PKey, oChassisTest);
										oChassesToBeTested.Remove(oChassisTest.PKey);
									}
								}
							}

							if ((nModuleMGridAttribute & (int)enumMGridModuleTypeAllowed.enumWarpDrive) != (int)enumMGridModuleTypeAllowed.enumWarpDrive || 
								bRelaxTest)
							{
								// A cell no chassis could hold is recorded as a conflict, and the
								// continue skips the narrowing step so the candidate set stays as
								// it was.
								if (!bHadMatch)
								{
									oWCGridConflictPt = new Point(i, j);
									oaConflicts.Add(oWCGridConflictPt);
									bHadConflict = true;
									continue;
								}
							}

							oChassesToBeTested = oChassesTested;
						}
					}
				}
			}

			// When the loops end with a non-empty candidate set, the first entry becomes the
			// chassis the module would go on; otherwise the ref argument is left as the caller
			// passed it.
			if (oChassesToBeTested.Count > 0)
			{
				oChassis = (Chassis)oChassesToBeTested.GetByIndex(0);
			} 
			return !(bHadConflict);
		}

		/// <summary>
		/// Concatenates every chassis's connector points in list order; duplicates from different
		/// chassis are kept.
		/// </summary>
		public virtual ArrayList GetCGridConnectors()
		{
			ArrayList oaConnectorPt = new ArrayList();
			ArrayList oaChassisConnectors = new ArrayList();
			Chassis oChassisTest = null;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				oaChassisConnectors = oChassisTest.GetCGridConnectors();
				for(int j = 0; j < oaChassisConnectors.Count; j++)
				{
					oaConnectorPt.Add(oaChassisConnectors[j]);
				}
			}
			return oaConnectorPt;
		}

		/// <summary>
		/// For each chassis it tries every offset from one module width to the left of the chassis
		/// through its right edge plus a module width, and from one module height above down past
		/// its bottom by a module height. A 2×1 module beside a 3×2 chassis gives x from -2 to 4
		/// and y from 1 down to -2, 28 trial points. Points are in entity MGrid coordinates and
		/// each is kept at most once.
		/// </summary>
		public ArrayList GetMGridPlacableLocs(Module oModule)
		{
			Chassis oChassis = null, oChassisTest = null;
			ArrayList oaConflicts = new ArrayList();
			ArrayList oaPlacableLocs = new ArrayList();
			Point oNewPt = Point.Empty;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				for(int x = -oModule.MGridWidth; x < oModule.MGridWidth + oChassisTest.MGridWidth; x++)
				{
					for(int y = oModule.MGridHeight; y > -oModule.MGridHeight - oChassisTest.MGridHeight; y--)
					{
						oNewPt = new Point(oChassisTest.XOffset + x, oChassisTest.YOffset + y);
						// The duplicate check runs first so CanModuleBePlaced, the expensive call,
						// is skipped for points already accepted through another chassis.
						if (!IsPlacableLocInList(oaPlacableLocs, oNewPt) && 
							CanModuleBePlaced(oModule, oChassisTest.XOffset + x, oChassisTest.YOffset + y, ref oaConflicts, ref oChassis))
						{
							oaPlacableLocs.Add(oNewPt);
						}
					}
				}
			}
			return oaPlacableLocs;
		}

		private bool IsPlacableLocInList(ArrayList oaPlacableLocs, Point oPointToFind)
		{
			Point oPointTest = Point.Empty;
			for(int i = 0; i < oaPlacableLocs.Count; i++)
			{
				oPointTest = (Point)oaPlacableLocs[i];
				if (oPointTest.X == oPointToFind.X && oPointTest.Y == oPointToFind.Y)
				{
					return true;
				}
			}
			return false;
		}

		//Gets list of Chassis that if we remove, we'll have twigs
		public DSSortedList GetChassisThatCannotBeRemoved()
		{
			DSSortedList oChildrenDependentOnParent = null, oTwigs = new DSSortedList();
			Chassis oChassisTest = null;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				oChildrenDependentOnParent = GetDependentChildrenOfChassis(oChassisTest);

				if (oChildrenDependentOnParent.Count > 0)
				{
					oTwigs.Add(oChassisTest.PKey, oChassisTest);
				}
			}
			return oTwigs;
		}

		/// <summary>
		/// Returns the non-base chassis that cannot be reached from the base without going through
		/// oChassisBeingRemoved. It starts with all non-base chassis, drops those touching the
		/// base, then repeatedly drops chassis touching the previous round's finds, never expanding
		/// from the removed chassis. Example: base B touches A and A touches C; removing A leaves
		/// {C}, while removing C returns an empty list because C is reached through A.
		/// </summary>
		public DSSortedList GetDependentChildrenOfChassis(Chassis oChassisBeingRemoved)
		{
			DSSortedList oChassesDependentOnThisOne = new DSSortedList();
			DSSortedList oLastRoundChassesAttachedToThisOne = new DSSortedList();
			DSSortedList oChassesAttachedTest = new DSSortedList();
			DSSortedList oProcessedChasses = new DSSortedList();
			Chassis oChassisTest = null, oChassisAttachedTest = null;
			oProcessedChasses = m_oChasses.Clone();
			oProcessedChasses.Remove(m_oBaseChassis.PKey);

			//If the base chassis is not the one in question
			if (oChassisBeingRemoved != m_oBaseChassis)
			{
				//All chasses attached to the base chassis are independent of the chassisremoved-in-question
				oLastRoundChassesAttachedToThisOne = GetChassesAttachedToThisChassis(m_oBaseChassis);
				for(int i = 0; i < oLastRoundChassesAttachedToThisOne.Count; i++)
				{
					oChassisTest = (Chassis)oLastRoundChassesAttachedToThisOne.GetByIndex(i);
					oProcessedChasses.Remove(oChassisTest.PKey);
				}

				//Go through last round and test for all attached chasses which one are dependent on the chassis we are trying to remove
				while(oLastRoundChassesAttachedToThisOne.Count > 0)
				{
					for(int i = 0; i < oLastRoundChassesAttachedToThisOne.Count; i++)
					{
						oChassisTest = (Chassis)oLastRoundChassesAttachedToThisOne.GetByIndex(i);
						if (oChassisTest != m_oBaseChassis && oChassisTest != oChassisBeingRemoved)
						{
							oChassesAttachedTest = GetChassesAttachedToThisChassis(oChassisTest);
							for(int j = 0; j < oChassesAttachedTest.Count; j++)
							{
								oChassisAttachedTest = (Chassis)oChassesAttachedTest.GetByIndex(j);
								if (oProcessedChasses.ContainsKey(oChassisAttachedTest.PKey) &&
									!oLastRoundChassesAttachedToThisOne.ContainsKey(oChassisAttachedTest.PKey) &&
									!oChassesDependentOnThisOne.ContainsKey(oChassisAttachedTest.PKey))
								{
									oChassesDependentOnThisOne.Add(oChassisAttachedTest.PKey, oChassisAttachedTest);
									oProcessedChasses.Remove(oChassisAttachedTest.PKey);
								}
							}
						}
					}

					// The chassis found this round become the frontier for the next one; the loop
					// stops when a round finds nothing new.
					oLastRoundChassesAttachedToThisOne = oChassesDependentOnThisOne;
					oChassesDependentOnThisOne = new DSSortedList();
				}
			}

			//Return chasses that are dependent on the one we're testing
			return oProcessedChasses;
		}

		/// <summary>
		/// Returns every other chassis in the entity that passes IsChassisAttachedToChassis with
		/// the given one.
		/// </summary>
		private DSSortedList GetChassesAttachedToThisChassis(Chassis oChassis)
		{
			DSSortedList oAttachedChasses = new DSSortedList();
			Chassis oChassisTest = null;

			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				if (oChassisTest != oChassis && IsChassisAttachedToChassis(oChassis, oChassisTest))
				{
					oAttachedChasses.Add(oChassisTest.PKey, oChassisTest);
				}
			}
			return oAttachedChasses;
		}

		/// <summary>
		/// Two chassis are attached when any pair of their connector points is identical or differs
		/// by one step along exactly one axis; a pair like (3,4) and (4,5) is within 1 on both axes
		/// but fails the same-row-or-column check.
		/// </summary>
		private bool IsChassisAttachedToChassis(Chassis oChassisA, Chassis oChassisB)
		{
			Point oConnectorPtA = Point.Empty, oConnectorPtB = Point.Empty;
			ArrayList oaChassisAConnectors = null, oaChassisBConnectors = null;
			bool bIsAttached = false;

			oaChassisAConnectors = oChassisA.GetCGridConnectors();
			oaChassisBConnectors = oChassisB.GetCGridConnectors();

			for(int i = 0; i < oaChassisAConnectors.Count; i++)
			{
				oConnectorPtA = (Point)oaChassisAConnectors[i];
				for(int j = 0; j < oaChassisBConnectors.Count; j++)
				{
					oConnectorPtB = (Point)oaChassisBConnectors[j];
					if (Math.Abs(oConnectorPtA.X - oConnectorPtB.X) <= 1 && 
						Math.Abs(oConnectorPtA.Y - oConnectorPtB.Y) <= 1)
					{
						if (oConnectorPtA.X == oConnectorPtB.X || oConnectorPtA.Y == oConnectorPtB.Y)
						{
							bIsAttached = true;
							i = oaChassisAConnectors.Count;
							j = oaChassisBConnectors.Count;
						}
					}
				}
			}

			return bIsAttached;
		}

		#endregion

		#region Serialize/Deserialize

		/// <summary>
		/// Slot 0 holds the base entity data, slot 1 a flat list of pairs (chassis type name,
		/// chassis data), with null as the name for GenericChassis, and slot 2 the base chassis key
		/// when a base exists. An exception is shown through DSMisc.ShowErrors and whatever had
		/// been written so far is still returned.
		/// </summary>
		public override DSSerialize Serialize(Session oSession)
		{
			Chassis oChassis = null;
			DSSerialize oSerialize = new DSSerialize();
	
			try
			{
				oSerialize.Set(0, base.Serialize(oSession));
				oSerialize.SetList(1);

				for(int i = 0; i < m_oChasses.Count; i++)
				{
					oChassis = (Chassis)m_oChasses.GetByIndex(i);

					if (oChassis.GetType() != typeof(GenericChassis))
					{
						oSerialize.SetListItem(1, oChassis.GetType().Name);
					}
					else
					{
						oSerialize.SetListItem(1, null);
					}
					oSerialize.SetListItem(1, oChassis.Serialize(oSession));
				}

				if (m_oBaseChassis != null)
				{
					oSerialize.Set(2, m_oBaseChassis.PKey);
				}

			}
			catch(Exception e)
			{
				DSMisc.ShowErrors(e);
			}	

			return oSerialize;
		}

		/// <summary>
		/// Reads the pairs written by Serialize. The current chassis are kept aside, so any
		/// incoming chassis whose PKey already exists is updated in place and re-added instead of
		/// being replaced by the new instance. Chassis absent from the message are left in the
		/// backup list.
		/// </summary>
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			string sModuleObjectName = string.Empty;
			System.Reflection.Assembly oAssembly = null;
			Type oType = null;
			ArrayList oaList = null;
			Chassis oChassis = null, oChassisTest = null;
			DSSortedList oBackupChasses = null;
			int i = 0, j = 0;

			oBackupChasses = m_oChasses.Clone();
			// After Clear, the first AddChassis in the loop sets a provisional base; the checks
			// after the loop then settle the final base.
			m_oChasses.Clear();

			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			oaList = oSerialize.GetList(1);
			for(i = 0; i < oaList.Count; i += 2)
			{
				// The chassis type is resolved by name inside the StellarLanes assembly and this
				// namespace, then built through a constructor taking the owning entity.
				oAssembly = System.Reflection.Assembly.Load("StellarLanes");
				if (oaList[i] == null)
				{
					sModuleObjectName = typeof(GenericChassis).Name;
				}
				else
				{
					sModuleObjectName = (string)oaList[i];
				}
				oType = oAssembly.GetType("BribeBex.StellarLanes.SharedDLL." + sModuleObjectName);
				oChassis = (Chassis)Activator.CreateInstance(oType, new object[]{this});
				oChassis.DeSerialize(oSession, (DSSerialize)oaList[i+1]);

				//If it's not in the list, then add it!
				oChassisTest = (Chassis)oBackupChasses.GetByKey(oChassis.PKey);
				if (oChassisTest == null)
				{
					oChassis.ParentEntity = this;
					AddChassis(oChassis);
				} 
				
				//If it is in the list, set it's variables then add it back
				if (oChassisTest != null)
				{
					oChassisTest.DeSerialize(oSession, (DSSerialize)oaList[i+1]);
					AddChassis(oChassisTest);
					oBackupChasses.Remove(oChassisTest.PKey);
				}
			}
			
			// Base selection falls through in order: the stored key, else index 0; if that lookup
			// gave nothing, a chassis whose GUID_Obsolete or PKey equals the stored string;
			// finally index 0.
			if (oSerialize.GetString(2).Length > 0)
			{
				m_oBaseChassis = (Chassis)m_oChasses.GetByKey(oSerialize.GetString(2));
			}
			else if (m_oChasses.Count > 0)
			{
				m_oBaseChassis = (Chassis)m_oChasses.GetByIndex(0);
			}

			if (m_oBaseChassis == null)
			{
				for(i = 0; i < m_oChasses.Count; i++)
				{
					oChassis = (Chassis)m_oChasses.GetByIndex(i);
					if (oChassis.GUID_Obsolete == oSerialize.GetString(2) || 
						oChassis.PKey == oSerialize.GetString(2))
					{
						m_oBaseChassis = oChassis;
						break;
					}
				}
			}

			if (m_oBaseChassis == null && m_oChasses.Count > 0)
			{
				m_oBaseChassis = (Chassis)m_oChasses.GetByIndex(0);
			}

			//Give deleted chassis to the profile
			if (Globals.Inst().Profile != null && Globals.Inst().OurShip == this)
			{
				for(j = 0; j < oBackupChasses.Count; j++)
				{
					oChassis = (Chassis)oBackupChasses.GetByIndex(j);
					oChassis.UnAssign();
					Globals.Inst().Profile.AddChassis(oChassis);
				}
			}
			
		}
			   

		#endregion

		#region Collision/Damage/Hit-Testing

		/// <summary>
		/// The entity's collision shape is the union of its chassis regions, returned as one flat
		/// list in chassis order.
		/// </summary>
		public override ArrayList GetRegions()
		{
			Chassis oChassis = null;
			ArrayList oaThisTimeArrRegions = new ArrayList();
			ArrayList oaChassisRegions = null;

			for(int z = 0; z < m_oChasses.Count; z++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(z);
				oaChassisRegions = oChassis.GetRegions();
				for(int i = 0; i < oaChassisRegions.Count; i++)
				{
					oaThisTimeArrRegions.Add(oaChassisRegions[i]);
				}
			}

			return oaThisTimeArrRegions;
		}

		/// <summary>
		/// The incoming amount is first passed through the pre-armor reduction of every chassis
		/// with structure left, compounding. The first living chassis the damage region hits takes
		/// half, and each other chassis takes half divided by the living count minus one. With one
		/// living chassis it takes everything. Example: three living chassis and 100 after
		/// reductions gives 50 to the hit one and 25 to each other.
		/// </summary>
		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere)
		{
			Chassis oChassisTest = null;
			Region oRegionHit = null;
			DSSortedList oChasses = null;
			int nNumberHit = 0;
			double nDamageDealt = 0, nStructurePointsAvail = 0, nSplitAmount = nAmount, nTotalDamageDealt = 0;
			bool bHadADirectHit = false;

			//Go through and see how many were hit that have structure points left
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				if (oChassisTest.StructurePoints > 0.0)
				{
					nSplitAmount = oChassisTest.GetPreArmorDamageReduction(nSplitAmount);
					nNumberHit++;
				}
			}

			//Deal the amount we know we're going to deal!!!!!!
			oChasses = m_oChasses.Clone();
			for(int i = 0; i < oChasses.Count; i++)
			{
				oChassisTest = (Chassis)oChasses.GetByIndex(i);
				oRegionHit = oChassisTest.HitTest(oDamageWhere);
				if (oChassisTest.StructurePoints > 0.0 &&
					(nNumberHit == 1 || (!bHadADirectHit && !Region.IsEmpty(oRegionHit))))
				{
					bHadADirectHit = true;
					if (nNumberHit == 1) //If our direct shot is our only shot, then just blast it
					{
						nTotalDamageDealt += oChassisTest.DealDamage(oSession, nSplitAmount, oRegionHit);
					}
					else
					{
						nTotalDamageDealt += oChassisTest.DealDamage(oSession, (nSplitAmount*0.50), oRegionHit);
					}
				}
				else
				{
					nDamageDealt = nSplitAmount*0.50;
					if (nNumberHit - 1 != 0)
					{
						nDamageDealt = nDamageDealt/(nNumberHit - 1);
					}
					nTotalDamageDealt += oChassisTest.DealDamage(oSession, nDamageDealt, oDamageWhere);
				}

				// Remaining structure is summed after each chassis has taken its share, so it
				// reflects this hit.
				if (oChassisTest.StructurePoints > 0)
				{
					nStructurePointsAvail += oChassisTest.StructurePoints;
				}
			}

			//For some reason we lost our base chassis?
			if (m_oBaseChassis == null && m_oChasses.Count > 0)
			{
				m_oBaseChassis = (Chassis)m_oChasses.GetByIndex(0);
			}

			//Kill us if all our chasses are gone or we're out of structure points
			if (!IsDead)
			{
				if (m_oChasses.Count == 0 || nStructurePointsAvail <= 0.0)
				{
					IsDead = true;
					base.HandleEntityDeath(oSession, oEntityDealingDamage);
					CanPickUpItems = false;
				}
			}

			return nTotalDamageDealt;
		}

		/// <summary>
		/// Returns the first non-empty region hit on any chassis in list order, or null when
		/// nothing is hit.
		/// </summary>
		public override Region HitTest(Region oTestRegion)
		{
			Chassis oChassisTest = null;
			Region oRegionHit = null, oReturnRegion = null;

			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassisTest = (Chassis)m_oChasses.GetByIndex(i);
				oRegionHit = oChassisTest.HitTest(oTestRegion);
				if (!Region.IsEmpty(oRegionHit))
				{
					oReturnRegion = oRegionHit;
					break;
				}
			}
			return oReturnRegion;
		}

		/// <summary>
		/// After the base handling, only chassis whose own hit test overlaps the collision region
		/// are told about it. The method always returns true.
		/// </summary>
		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion)
		{
			Chassis oChassisTest = null;
			Region oRegionHit = null;
			DSSortedList oChasses = null;

			base.Collision (oSession, oCollidedWith, nElapsedTime, oCollisionRegion);

			//Do a copy so we don't have multi-thread locking issues
			lock(m_oChasses)
			{
				oChasses = m_oChasses.Clone();
			}

			for(int i = 0; i < oChasses.Count; i++)
			{
				oChassisTest = (Chassis)oChasses.GetByIndex(i);
				oRegionHit = oChassisTest.HitTest(oCollisionRegion);
				if (!Region.IsEmpty(oRegionHit))
				{
					oChassisTest.Collision(oCollidedWith, nElapsedTime, oCollisionRegion);
				}
			}
			return true;
		}

		#endregion

		#region HUD Display

		//Modules will add their level special traits here
		private double GetLevelSpecialTraitTotal(enumEntProperties nPropertyToGet)
		{
			ItemSpecialTrait oTrait = null;
			double nReturnVal = 0;

			for(int i = 0; i < LevelSpecialTraits.Count; i++)
			{
				oTrait = (ItemSpecialTrait)LevelSpecialTraits[i];
				if (oTrait.SpecialTraitEnum == nPropertyToGet)
				{
					nReturnVal += oTrait.Value;
				}
			}

			return nReturnVal;
		}

		/// <summary>
		/// Most properties are the base value plus every chassis total plus matching level traits.
		/// HUD_HPDetail instead starts from BaseHUDLevel and takes the largest chassis value, so a
		/// base of 1 with chassis reporting 3 and 2 gives 3 before traits are added.
		/// Structure_Current and Structure_Max are requested from chassis with the multiply flag
		/// off.
		/// </summary>
		public override double CalculatePropertyTotal(enumEntProperties nPropertyToGet)
		{
			Chassis oChassis = null;
			double nTotal = 0;
			bool bMultiply = true;

			if (nPropertyToGet == enumEntProperties.Structure_Current || nPropertyToGet == enumEntProperties.Structure_Max)
			{
				bMultiply = false;
			}

			nTotal = base.CalculatePropertyTotal (nPropertyToGet);

			if (nPropertyToGet == enumEntProperties.HUD_HPDetail)
			{
				nTotal = this.BaseHUDLevel;
			}

			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				if (nPropertyToGet == enumEntProperties.HUD_HPDetail)
				{
					nTotal = DSMisc.Max(nTotal, oChassis.GetPropertyTotal(nPropertyToGet, bMultiply));
				} 
				else
				{
					nTotal += oChassis.GetPropertyTotal(nPropertyToGet, bMultiply);
				}
			}

			nTotal += GetLevelSpecialTraitTotal(nPropertyToGet);

			return nTotal;
		}

		/// <summary>
		/// Called to draw energy in.  Only gets energy available from this round.  It doesn't
		/// take energy from the batteries.
		/// </summary>
		public virtual double TakeEnergy(double nAmountToTake)
		{
			Chassis oChassis = null;
			double nAmountTaken = 0;

			//If there's enough, then we similarly set the amount available to the amount left over
			//Otherwise we set the amount available to zero
			if (nAmountToTake <= m_nEnergyForRound)
			{
				nAmountTaken = nAmountToTake;
				m_nEnergyForRound -= nAmountToTake;
				nAmountToTake = 0;
			} 
			else
			{
				nAmountTaken = m_nEnergyForRound;
				nAmountToTake -= m_nEnergyForRound;
				m_nEnergyForRound = 0;
			}

			//If still need, then take from chassis
			if (nAmountToTake > 0)
			{
				// Any shortfall is requested from each chassis in turn, stopping once the request
				// is covered; the return value can therefore be less than asked when every source
				// runs dry.
				for(int i = 0; i < m_oChasses.Count && nAmountToTake > 0; i++)
				{
					oChassis = (Chassis)m_oChasses.GetByIndex(i);
					double nChassisTaken = oChassis.TakeEnergy(nAmountToTake);
					nAmountTaken += nChassisTaken;
					nAmountToTake -= nChassisTaken;
				}
			}

			return nAmountTaken;
		}

		/// <summary>
		/// Reads the Energy_Available property total, which is separate from the per-frame budget
		/// used by TakeEnergy.
		/// </summary>
		public virtual double GetEnergyAvailable()
		{
			return GetPropertyTotal(enumEntProperties.Energy_Available);
		}

		/// <summary>
		/// Resets the entity's own structure to its maximum, then each chassis's health.
		/// </summary>
		public void RestoreToFullHealth()
		{
			Chassis oChassis = null;
			
			this.StructurePoints = this.MaxStructurePoints;
			for(int i = 0; i < m_oChasses.Count; i++)
			{
				oChassis = (Chassis)m_oChasses.GetByIndex(i);
				oChassis.RestoreToFullHealth();
			}		
		}

		/// <summary>
		/// The detail level is the HUD_HPDetail total cast straight to enumHUDDetail, so the
		/// integer order of that enum decides which elements appear. Only other named entities that
		/// are wave entities or portals in the current zone are labelled.
		/// </summary>
		private void RenderHPBarHUD(RenderSettings oRenderSettings)
		{
			enumHUDDetail nHUDLevel = enumHUDDetail.Name;
			int nHUDDetail = 0;

			nHUDDetail = (int)CalculatePropertyTotal(enumEntProperties.HUD_HPDetail);
			nHUDLevel = (enumHUDDetail)nHUDDetail;

			//Render names
			foreach(Entity oEntity in Globals.Inst().MyZone.Entitys.Values)
			{
				if (oEntity != this && oEntity.Name.Length > 0)
				{
					if (oEntity.IsWaveEntity || oEntity.EntityType == BribeBex.StellarLanes.SharedDLL.enumEntityType.Portal)
					{
						RenderEntityName(nHUDLevel, oRenderSettings, oEntity);
					}
				}
			}
		}

		/// <summary>
		/// Structure, shield and energy fractions come from property totals for complex entities.
		/// Other entities get only a structure fraction, so their shield and energy stay 0.
		/// Negative fractions are raised to 0 before drawing. Text x is moved left by 2.5 pixels
		/// per character, so an 8-character name starts 20 pixels left of the entity.
		/// </summary>
		private void RenderEntityName(enumHUDDetail nHUDLevel, RenderSettings oRenderSettings, Entity oEntity)
		{
			double nStructurePerc = 0, nShieldPerc = 0, nEnergyPerc = 0;
			double nBarWidth = 95;
			double nBarHeight = 10;
			int nY = 0, nColor = 0;
			System.Drawing.Color oDrawColor = System.Drawing.Color.White;
			Rectangle oDestRect = Rectangle.Empty;
			ComplexEntity oComplex = null;
			string sName = "";
			Vector2 vScreenPt = Vector2.Empty;
			int nShieldBarHeight = 6;
			int nEnergyBarHeight = 6;

			if (Globals.ObjectIsComplexEntity(oEntity))
			{
				oComplex = (ComplexEntity)oEntity;
				nStructurePerc = oComplex.GetPropertyTotal(enumEntProperties.Structure_Current)/oComplex.GetPropertyTotal(enumEntProperties.Structure_Max);
				nShieldPerc = oComplex.GetPropertyTotal(enumEntProperties.Shield_Current)/oComplex.GetPropertyTotal(enumEntProperties.Shield_Max);
				nEnergyPerc = oComplex.GetPropertyTotal(enumEntProperties.Energy_Available)/oComplex.GetPropertyTotal(enumEntProperties.Energy_MaxStorage);
			} 
			else
			{
				nStructurePerc = oEntity.StructurePoints/oEntity.MaxStructurePoints;
			}

			if (nStructurePerc < 0)
			{
				nStructurePerc = 0;
			}
			if (nShieldPerc < 0)
			{
				nShieldPerc = 0;
			}
			if (nEnergyPerc < 0)
			{
				nEnergyPerc = 0;
			}
		
			vScreenPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, oEntity.Pos);
			nY = (int)(vScreenPt.Y + 25);

			if ((int)nHUDLevel >= (int)enumHUDDetail.Name)
			{
				sName = oEntity.Name;
				// Player-owned entities are tinted light green and unowned wave entities red;
				// anything else stays white.
				if (oEntity.OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED)
				{
					oDrawColor = System.Drawing.Color.LightGreen;
				}
				else if (oEntity.IsWaveEntity)
				{
					oDrawColor = System.Drawing.Color.Red;
				}
			}

			if (nHUDLevel == enumHUDDetail.Name || nHUDLevel == enumHUDDetail.HP3ColorIndicator)
			{
				Globals.Inst().GameEngine.RenderText(vScreenPt.X - ((sName.Length/((double)1))*2.5), (nY - 7), System.Drawing.Color.FromArgb(150, oDrawColor), sName);
			}

			if (nHUDLevel == enumHUDDetail.HP3ColorIndicator)
			{
				// Indicator colour by structure fraction: below 0.25 red, below 0.50 yellow,
				// otherwise light green; e.g. 0.4 shows yellow.
				if (nStructurePerc < 0.25)
				{
					nColor = System.Drawing.Color.Red.ToArgb();
				} 
				else if (nStructurePerc < 0.50)
				{
					nColor = System.Drawing.Color.Yellow.ToArgb();
				}
				else
				{
					nColor = System.Drawing.Color.LightGreen.ToArgb();
				}

				// An 8×8 square is placed 11 pixels to the left of where the name text starts.
				oDestRect = new Rectangle((int)(vScreenPt.X - ((sName.Length/((double)1))*2.5) - 11), 
					   nY - 4, 8, 8);
				Globals.Inst().GameEngine.RenderTexture2D("HP Indicator", Rectangle.Empty, oDestRect, Vector2.Empty, 0, 0, false, nColor);
			}

			if ((int)nHUDLevel >= (int)enumHUDDetail.HPBar1_2PlusName)
			{
				RenderBarEx((int)vScreenPt.X, nY, (int)nBarWidth, (int)nBarHeight, 
							System.Drawing.Color.FromArgb(100,0,0).ToArgb(), 
							System.Drawing.Color.Red.ToArgb(), System.Drawing.Color.White.ToArgb(), nStructurePerc, sName);
			}

			if (oComplex != null)
			{
				// Energy and shield bars need a complex entity; for a 10-pixel health bar the
				// energy bar centre is 8 pixels below the line and the shield bar centre 11 pixels
				// below, and the shield is drawn last.
				if ((int)nHUDLevel >= (int)enumHUDDetail.HPBar5PlusEnergyDisplay)
				{
					RenderBar((int)vScreenPt.X, nY + (int)(nBarHeight/2) + 3, (int)nBarWidth, (int)nShieldBarHeight, 
						System.Drawing.Color.FromArgb(132,137,0).ToArgb(), 
						System.Drawing.Color.Yellow.ToArgb(), nEnergyPerc);
				}

				if ((int)nHUDLevel >= (int)enumHUDDetail.HPBar4PlusShieldDisplay)
				{
					RenderBar((int)vScreenPt.X, nY + (int)(nBarHeight/2) + (int)(nEnergyBarHeight/2) + 3, (int)nBarWidth, (int)nShieldBarHeight, 
						System.Drawing.Color.FromArgb(0,0,140).ToArgb(), 
						System.Drawing.Color.Blue.ToArgb(), nShieldPerc);
				}
			}
		}

		/// <summary>
		/// Draws a full background rectangle centred on the point, then a fill inset by one pixel
		/// on each side whose width scales with nPerc. A 95×6 bar at half fill gets a 46×4 inner
		/// rectangle.
		/// </summary>
		private void RenderBar(int nCenterX, int nCenterY, int nWidth, int nHeight, int nBaseColor, int nMainColor, double nPerc)
		{
			Rectangle oRect = Rectangle.Empty;
			oRect = new Rectangle((int)(nCenterX - (nWidth/((double)2))), (int)(nCenterY - (nHeight/((double)2))), (int)nWidth, (int)nHeight);
			Globals.Inst().GameEngine.RenderRect2D(oRect, nBaseColor, 0.0);
			oRect = new Rectangle((int)(nCenterX - (nWidth/((double)2)) + 1), (int)(nCenterY - (nHeight/((double)2)) + 1), (int)((nWidth - 2)*nPerc), (int)nHeight - 2);
			Globals.Inst().GameEngine.RenderRect2D(oRect, nMainColor, 0.0);
		}
	
		/// <summary>
		/// Same two-rectangle bar as RenderBar, with the text drawn over it, shifted left by 2.5
		/// pixels per character and up 7 pixels.
		/// </summary>
		private void RenderBarEx(int nCenterX, int nCenterY, int nWidth, int nHeight, int nBaseColor, int nMainColor, int nTextMainColor, double nPerc, string sText)
		{
			Rectangle oRect = Rectangle.Empty, oRect2 = Rectangle.Empty;
			double nTextX = 0, nTextY = 0;

			nTextX = nCenterX - ((sText.Length/((double)1))*2.5);
			nTextY = nCenterY - 7;

			oRect = new Rectangle((int)(nCenterX - (nWidth/((double)2))), (int)(nCenterY - (nHeight/((double)2))), (int)nWidth, (int)nHeight);
			Globals.Inst().GameEngine.RenderRect2D(oRect, nBaseColor, 0.0);
			
			oRect2 = new Rectangle((int)(nCenterX - (nWidth/((double)2)) + 1), (int)(nCenterY - (nHeight/((double)2)) + 1), (int)((nWidth - 2)*nPerc), (int)nHeight - 2);
			Globals.Inst().GameEngine.RenderRect2D(oRect2, nMainColor, 0.0);
			Globals.Inst().GameEngine.RenderText(nTextX, nTextY, System.Drawing.Color.FromArgb(nTextMainColor), sText);

		}
	
		#endregion

		#region Properties

		/// <summary>
		/// Replaces the list without updating the base chassis or each chassis's ParentEntity,
		/// unlike AddChassis.
		/// </summary>
		public DSSortedList Chasses
		{
			get { return m_oChasses; }
			set { m_oChasses = value; }
		}

		public Chassis BaseChassis
		{
			get { return m_oBaseChassis; }
			set { m_oBaseChassis = value; }
		}

		/// <summary>
		/// The getter reports the summed Structure_Mass property, while the setter writes through
		/// to the base Entity.
		/// </summary>
		public override double Mass
		{
			get { return GetPropertyTotal(enumEntProperties.Structure_Mass); }
			set { base.Mass = value; }
		}

		/// <summary>
		/// For a player-owned entity the session's player name is fetched and cached on each read;
		/// otherwise the cached value is returned.
		/// </summary>
		public override string Name
		{
			get 
			{
				if (OwnerSocketID != MiscConstants.m_cNOSOCKETIDASSIGNED)
				{
					m_sName = Globals.Inst().Session.GetPlayerName(OwnerSocketID);
				}
				return m_sName;
			}
		}

		/// <summary>
		/// This allows you to mandate a hud level display (and color indicator)
		/// </summary>
		public int BaseHUDLevel
		{
			get { return m_nBaseHUDLevel; }
			set { m_nBaseHUDLevel = value; }
		}

		#endregion
	}
}
