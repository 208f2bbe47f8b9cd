/*
 * Keeps zones in a list sorted by each zone's PKey string and provides operations across them.
 * These include finding an entity in any zone, adding an entity to the zone named by its latest
 * location, advancing all zones in key order, moving an entity between zones, and picking the
 * zones nearest a given one. ChangeZone goes through AddEntity, which requires the target zone to
 * be present.
 */
using System.Collections;
using System.Collections.Generic;
using IxtaLia;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace BribeBex.StellarLanes.SharedDLL
{
	#region Zone collection

	public class Zones : SortedList<string, Zone>
	{
		/// <summary>
		/// Files each zone added here under its own PKey; adding a second zone with the same key
		/// throws.
		/// </summary>
		public new void Add(Zone oZone)
		{
			base.Add(oZone.PKey, oZone);
		}

		public Entity GetEntity(string sEntityGuid)
		{
			Entity oEntity = null;

			foreach (Zone oZone in this.Values)
			{
				if (oZone.Entitys.ContainsKey(sEntityGuid))
				{
					oEntity = oZone.Entitys[sEntityGuid];
					break;
				}
			}

			return oEntity;
		}

		public void AddEntity(Session oSession, Entity oEntity, bool bResentIntoNetwork)
		{
			Zone oZone = null;

			// The indexer throws if no zone has that key; an entity the zone already holds is left
			// as it is.
			oZone = this[oEntity.MostUpToDateLoc.ZoneID.ToString()];
			if (!oZone.Entitys.ContainsKey(oEntity.PKey))
			{
				oZone.AddEntity(oSession, oEntity, bResentIntoNetwork);
			}
		}

		public void Advance(Session oSession, double nElapsedTime)
		{
			foreach (Zone oZone in this.Values)
			{
				oZone.Advance(oSession, nElapsedTime);
			}
		}

		/// <summary>
		/// Removes the entity from any zone that holds it but is not the zone named by its
		/// Location. It is then added to the zone named by MostUpToDateLoc.
		/// </summary>
		public void ChangeZone(Session oSession, Entity oEntity)
		{
			foreach (Zone oZone in this.Values)
			{
				if (oZone.Entitys.ContainsKey(oEntity.PKey) &&
					oZone.ZoneID != oEntity.Location.ZoneID)
				{
					// entity no longer belongs to this zone
					oZone.Entitys.Remove(oEntity.PKey);
				}
			}

			this.AddEntity(oSession, oEntity, false);
		}

		public Zones GetShallowCopy()
		{
			Zones oCopy	= null;

			oCopy = new Zones();

			foreach (Zone oZone in this.Values)
			{
				oCopy.Add(oZone);
			}

			return oCopy;
		}

		/// <summary>
		/// Repeatedly picks the zone nearest the target from a shallow copy and removes each pick
		/// so it is not chosen again. The target itself is skipped, and fewer than nNumToFind zones
		/// come back if the copy runs out. Ties keep the zone earlier in key order, because only a
		/// strictly shorter distance replaces the current pick.
		/// </summary>
		public Zones GetClosestZones(Zone oTargetZone, int nNumToFind)
		{
			Zones oZones			= null;
			Zones oFoundZones		= new Zones();
			Zone  oFoundZone		= null;

			oZones = this.GetShallowCopy();
			for (int i = 0; i < nNumToFind; i++)
			{
				oFoundZone = null;
				foreach (Zone oZone in oZones.Values)
				{
					if (oTargetZone != oZone)
					{
						if ((oFoundZone == null) || 
							(DSMath.Distance(oFoundZone.X, oFoundZone.Y, oTargetZone.X, oTargetZone.Y) > DSMath.Distance(oZone.X, oZone.Y, oTargetZone.X, oTargetZone.Y)))
						{
							oFoundZone = oZone;
						}
					}
				}
				if (oFoundZone != null)
				{
					oZones.Remove(oFoundZone.ZoneID.ToString());
					oFoundZones.Add(oFoundZone);
				}
			}



			return oFoundZones;
		}
	}

	#endregion
}
