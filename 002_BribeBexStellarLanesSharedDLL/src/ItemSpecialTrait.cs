/*
 * Holds one special trait on an item: its database ID, its property enum and a numeric value.
 * Serialize and DeSerialize store the three fields in fixed slots 0 to 2, and the trait's name is
 * looked up from the special traits table in the global resource manager. TotalValuesForTraits
 * sums the values of all traits in a list that affect one property.
 */
using System.Collections;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class ItemSpecialTrait
	{
		private int m_nSpecialTraitDBID;
		/// <summary>
		/// Defaults to LastItem until set or deserialized.
		/// </summary>
		private enumEntProperties m_nDenormalizedSpecialTraitEnum = enumEntProperties.LastItem;
		private double m_nValue;

		public DSSerialize Serialize()
		{
			DSSerialize oSerialize = new DSSerialize();

			oSerialize.Set(0,m_nSpecialTraitDBID);
			oSerialize.Set(1,(int) m_nDenormalizedSpecialTraitEnum);
			oSerialize.Set(2,m_nValue);

			return oSerialize;
		}

		/// <summary>
		/// Reads the same slots Serialize writes, so the slot order of both methods must stay in
		/// step.
		/// </summary>
		public void DeSerialize(DSSerialize oSerialize)
		{			
			m_nSpecialTraitDBID = (int) oSerialize.GetInt(0);
			m_nDenormalizedSpecialTraitEnum = (enumEntProperties) oSerialize.GetInt(1);
			m_nValue = oSerialize.GetDouble(2);
		}
		
		public string GetTraitDescription()
		{
			DSGobTable oTable = null;			
			string sDescription = string.Empty;

			oTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SPECIALTRAITS);
			// Looks up the trait's name by its database ID, not by its property enum.
			sDescription = (string) oTable.GetData(GobConstants.m_cCLMN_STRAITNAME, m_nSpecialTraitDBID);
			
			return sDescription;
		}

		/// <summary>
		/// Every element must be an ItemSpecialTrait for the cast to succeed; an empty list gives
		/// 0, and traits with other property enums are ignored.
		/// </summary>
		public static double TotalValuesForTraits(ArrayList oSpecialTraits, enumEntProperties nTypeToTotalFor)
		{
			ItemSpecialTrait oCurr = null;
			double nRtn = 0;

			for (int x=0; x < oSpecialTraits.Count; x++)
			{
				oCurr = (ItemSpecialTrait)oSpecialTraits[x];
				if (oCurr.SpecialTraitEnum == nTypeToTotalFor)
					nRtn += oCurr.Value;
			}
			return nRtn;
		}
		
		//Properties
		public int SpecialTraitID
		{
			get {return m_nSpecialTraitDBID;}
			set {m_nSpecialTraitDBID = value;}
		}

		public double Value
		{
			get {return m_nValue;}
			set {m_nValue = value;}
		}

		public enumEntProperties SpecialTraitEnum
		{
			get {return m_nDenormalizedSpecialTraitEnum;}
			set {m_nDenormalizedSpecialTraitEnum = value;}
		}
	}
}
