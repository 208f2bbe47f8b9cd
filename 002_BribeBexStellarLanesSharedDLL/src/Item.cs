/*
 * Represents an item attached to a ComplexEntity. Each Advance call stores energy from power-tap
 * special traits and repairs structure from self-repair traits, and GetPropertyTotal and
 * TakeEnergy read that result. Advance resets the stored energy and TakeEnergy draws it down, so
 * within a frame TakeEnergy only sees energy stored by the latest Advance. Trait values come from
 * the item's own list, plus the parent's level traits where noted. Serialize and DeSerialize use
 * the same six numbered slots.
 */
using System;
using System.Collections;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace BribeBex.StellarLanes.SharedDLL
	{
	public class Item : Structure
		{
		private DSNetPKey m_oPKey;

		private ComplexEntity m_oParentEntity;

		private ArrayList m_oSpecialTraits = new ArrayList();

		private enumItemLevel m_nItemLevel;

		private enumItemClass m_nItemClass;

		private long m_nMinLevel;

		/// <summary>
		/// Energy stored from power-tap traits during the latest Advance. It is zeroed at the start
		/// of Advance and reduced by TakeEnergy.
		/// </summary>
		private double m_nSpecialTrait_EnergyStoredThisFrame;

		public virtual void CreatedAsNewItem()
			{
			}

		public virtual void Advance(Session oSession, double nElapsedTime)
			{
			double nLocalSpecTraitVal=0;

			// A dead parent returns before the reset, so any energy left from the previous frame
			// stays stored. ParentEntity must already be set.
			if ( ParentEntity.IsDead == true )
				return;

			// Do special traits
			m_nSpecialTrait_EnergyStoredThisFrame=0;
			nLocalSpecTraitVal=ItemSpecialTrait.TotalValuesForTraits(m_oSpecialTraits,enumEntProperties.SpecialTraits_PowerTap);

			// Only the item whose key matches the parent's base chassis adds the parent's level
			// power-tap traits, rather than every item adding them.
			if ( PKey == m_oParentEntity.BaseChassis.PKey )
				{
				double oSpecTraitOnPlayer=0;
				oSpecTraitOnPlayer=ItemSpecialTrait.TotalValuesForTraits(m_oParentEntity.LevelSpecialTraits,enumEntProperties.SpecialTraits_PowerTap);
				nLocalSpecTraitVal+=oSpecTraitOnPlayer;
				}
			// Example: a trait total of 5 and 0.2 elapsed seconds stores 1.0 energy.
			m_nSpecialTrait_EnergyStoredThisFrame=nElapsedTime*nLocalSpecTraitVal;

			// self repair
			nLocalSpecTraitVal=nElapsedTime*(ItemSpecialTrait.TotalValuesForTraits(m_oSpecialTraits,enumEntProperties.SpecialTraits_SelfRepair) + ItemSpecialTrait.TotalValuesForTraits(m_oParentEntity.LevelSpecialTraits,enumEntProperties.SpecialTraits_SelfRepair));
			// Unlike power tap, self-repair adds the parent's level traits for every item. The
			// repair amount, the maximum and the current points go to DSMath.MoveTowords, and its
			// result replaces StructurePoints.
			StructurePoints=DSMath.MoveTowords(MaxStructurePoints,StructurePoints,nLocalSpecTraitVal);
			}

		/// <summary>
		/// This looks through its properties to see if it contains property
		/// in question
		/// </summary>
		/// <param name="nPropertyToGet">Property to total</param>
		/// <param name="bIncludeChildren">Should we recurse?</param>
		public virtual double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
			{
			double nValueToReturn=0;

			// Structure values are clamped with DSMisc.Max(0, ...), so negative values add
			// nothing. Energy_Available reports only the energy not yet taken this frame.
			if ( nPropertyToGet==enumEntProperties.Energy_Available )
				nValueToReturn+=m_nSpecialTrait_EnergyStoredThisFrame;
			else if ( nPropertyToGet==enumEntProperties.Structure_Current )
				nValueToReturn+=DSMisc.Max(0,this.StructurePoints);
			else if ( nPropertyToGet==enumEntProperties.Structure_Max )
				nValueToReturn+=DSMisc.Max(0,this.MaxStructurePoints);
			else if ( nPropertyToGet==enumEntProperties.Structure_Mass )
				nValueToReturn+=DSMisc.Max(0,this.Mass);
			else if ( nPropertyToGet==enumEntProperties.Structure_PercentDamageRedux )
				nValueToReturn+=DSMisc.Max(0,this.PercentDamageRedux);
			else if ( nPropertyToGet==enumEntProperties.Structure_FixedDamageRedux )
				nValueToReturn+=DSMisc.Max(0,this.FixedDamageRedux);

			// Trait values for the same property are added on top, so a property can get both a
			// base value and trait bonuses.
			nValueToReturn+=GetSpecialTraitValue(nPropertyToGet);

			return nValueToReturn;
			}

		/// <summary>
		/// Sums Value over every trait whose SpecialTraitEnum equals the property. It returns 0 for
		/// an empty list.
		/// </summary>
		private double GetSpecialTraitValue(enumEntProperties nPropertyToGet)
			{
			ItemSpecialTrait oSpecTrait=null;
			double nValueSoFar=0;
			for (int i=0 ; i<SpecialTraits.Count ; i++)
				{
				oSpecTrait=(ItemSpecialTrait)SpecialTraits[i];
				if ( oSpecTrait.SpecialTraitEnum==nPropertyToGet  )
					nValueSoFar+=oSpecTrait.Value;
				}
			return nValueSoFar;
			}

		public string PKey
			{
			get 
				{
				return m_oPKey.ToString();
				}
			}

		public DSNetPKey PKeyObject
			{
			get 
				{
				return m_oPKey;
				}
			set 
				{
				m_oPKey=value;
				}
			}

		public enumItemLevel ItemLevel
			{
			get 
				{
				return m_nItemLevel;
				}
			set 
				{
				m_nItemLevel=value;
				}
			}

		public enumItemClass	ItemClass
			{
			get 
				{
				return m_nItemClass;
				}
			
			set 
				{
				m_nItemClass=value;
				}
			}

		public ArrayList SpecialTraits
			{
			get 
				{
				return m_oSpecialTraits;
				}
			
			set 
				{
				m_oSpecialTraits=value;
				}
			}


		public virtual string Name
			{
			get 
				{
				// Keeps only the text after the last dot of the type name, for example "A.B.Laser"
				// becomes "Laser". With no dot, LastIndexOf gives -1 and Substring(0) returns the
				// whole name.
				string sName=this.GetType().ToString();
				int nIndex=sName.LastIndexOf(".");
				sName=sName.Substring(nIndex+1);
				return sName;
				}
			}

		/// <summary>
		/// This is the object that 'owns' this entity.
		/// </summary>
		public virtual ComplexEntity ParentEntity
			{
			get 
				{
				return m_oParentEntity;
				}
			
			set 
				{
				m_oParentEntity=value;
				}
			}

		public virtual bool Active
			{
			get 
				{
				return true;
				}
			}

		public virtual void RenderForEditor3D(System.Drawing.Rectangle oAreaToDrawAt, RenderSettings oRenderSettings)
			{
			
			}

		public virtual void HoverStart()
			{

			}

		public virtual void HoverRender3D()
			{

			}

		public virtual ArrayList GetHoverRenderText()
			{
			ArrayList oArrayList=new ArrayList();
			// Compares against the global ship's LevelID, not the parent entity. For example,
			// MinLevel 10 against level 8 adds "*Level 10 Required*".
			if ( MinLevel>Globals.Inst().OurShip.LevelID )
				{
				oArrayList.Add("*Level "+MinLevel.ToString()+" Required*");
				}
			return oArrayList;
			}


		public virtual void HoverStop()
			{

			}

		/// <summary>
		/// This is used in special traits to determine the amount of energy received.
		/// </summary>
		public virtual double TakeEnergy(double nAmountToTake)
			{
			double nEnergyTaken=0;
			
			// Example with 3 stored: asking for 5 returns 3 and leaves 0, while asking for 2
			// returns 2 and leaves 1.
			if ( nAmountToTake > m_nSpecialTrait_EnergyStoredThisFrame )
				{
				nEnergyTaken=m_nSpecialTrait_EnergyStoredThisFrame;
				m_nSpecialTrait_EnergyStoredThisFrame=0;
				}
			else if ( m_nSpecialTrait_EnergyStoredThisFrame >= nAmountToTake )
				{
				nEnergyTaken=nAmountToTake;
				m_nSpecialTrait_EnergyStoredThisFrame-=nAmountToTake;
				}

			return nEnergyTaken;
			}
		public override DSSerialize Serialize(Session oSession)
			{
			ItemSpecialTrait oSpecialTrait=null;
			DSSerialize oSerialize=new DSSerialize();
			// Slot layout: 0 is the base structure, 1 the level, 2 the class, 3 the trait list, 4
			// the key and 5 the minimum level. DeSerialize reads the same indices, so both methods
			// must change together.
			oSerialize.Set(0, base.Serialize(oSession));
			oSerialize.Set(1, (int)m_nItemLevel);
			oSerialize.Set(2, (int)m_nItemClass);

			oSerialize.SetList(3);
			for (int i=0 ; i<SpecialTraits.Count ; i++)
				{
				oSpecialTrait=(ItemSpecialTrait)SpecialTraits[i];
				oSerialize.SetListItem(3, oSpecialTrait.Serialize());
				}

			oSerialize.Set(4, PKeyObject.Serialize());

			oSerialize.Set(5, m_nMinLevel);
			return oSerialize;
			}

		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
			{
			ItemSpecialTrait oSpecialTrait=null;
			DSSerialize oSerializeTrait=null;
			ArrayList oArrayListSpecialTrait=null;
			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			m_nItemLevel=(enumItemLevel)oSerialize.GetInt(1);
			m_nItemClass=(enumItemClass)oSerialize.GetInt(2);

			oArrayListSpecialTrait=oSerialize.GetList(3);
			// The existing list is cleared in place, so repeated deserialization does not add
			// traits twice.
			SpecialTraits.Clear();
			for (int i=0 ; i<oArrayListSpecialTrait.Count ; i++)
				{
				oSerializeTrait=(DSSerialize)oArrayListSpecialTrait[i];
				oSpecialTrait=new ItemSpecialTrait();
				oSpecialTrait.DeSerialize(oSerializeTrait);
				SpecialTraits.Add(oSpecialTrait);
				}

			// Reads into the existing PKeyObject instead of creating a new one, so that object
			// must already exist.
			PKeyObject.DeSerialize((DSSerialize)oSerialize.Get(4));

			m_nMinLevel=oSerialize.GetLong(5);
			}

		public long MinLevel
			{
			get 
				{
				return m_nMinLevel;
				}
			
			set 
				{
				m_nMinLevel=value;
				}
			}

		}
	}
