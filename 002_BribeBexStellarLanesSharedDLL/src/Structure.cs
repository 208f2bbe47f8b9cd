/*
 * Holds the hit points, damage reductions and mass that Entity builds on, and turns raw damage
 * into reduced damage. Serialize and DeSerialize pair up over enumStrucSerialOrder slots and must
 * stay in step.
 */
using System;
using Microsoft.DirectX;
using System.Xml.Serialization;

using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Structure
	{
		//===== Private members =====
			private double m_nPercentDamageRedux = 0;
			private double m_nFixedDamageRedux = 0;
			/// <summary>
			/// Points, max points and mass start at 1, and both reductions at 0, so damage passes
			/// through unchanged by default.
			/// </summary>
			private double m_nStructurePoints = 1;
			private double m_nMaxStructurePoints=1;
			private double m_nMass = 1;


		//===== Constructors =====
			public Structure()
			{
			}


		//===== Public methods =====
			public virtual double ReduceDamage(double nDamageAmount)
			{
				// The percentage cut, as a fraction, applies before the fixed cut, and the result
				// is floored at 0. For example, 20 damage with 0.25 and 3 gives 20 - 5 - 3 = 12.
				double nRetVal = nDamageAmount;
				nRetVal -= nRetVal * m_nPercentDamageRedux;
				nRetVal -= m_nFixedDamageRedux;
				nRetVal = Math.Max(0, nRetVal);
				return nRetVal;
			}

			/// <summary>
			/// Same order and floor, but uses the reductions passed in instead of this structure's
			/// own values.
			/// </summary>
			public virtual double ReduceDamage(double nDamageAmount, double nFixedRedux, double nPercRedux)
			{
				double nRetVal = nDamageAmount;
				nRetVal -= nRetVal * nPercRedux;
				nRetVal -= nFixedRedux;
				nRetVal = Math.Max(0, nRetVal);
				return nRetVal;
			}

			public virtual DSSerialize Serialize(Session oSession)
			{
				DSSerialize oRetVal = new DSSerialize();

				oRetVal.Set((int)enumStrucSerialOrder.StructurePoints, StructurePoints);
				oRetVal.Set((int)enumStrucSerialOrder.MaxStructurePoints, MaxStructurePoints);
				oRetVal.Set((int)enumStrucSerialOrder.PercentDamageRedux, PercentDamageRedux);
				oRetVal.Set((int)enumStrucSerialOrder.FixedDamageRedux, FixedDamageRedux);
				oRetVal.Set((int)enumStrucSerialOrder.Mass, m_nMass);
				return oRetVal;
			}

			public virtual void DeSerialize(Session oSession, DSSerialize oSerialize)
			{
				StructurePoints = oSerialize.GetDouble((int)enumStrucSerialOrder.StructurePoints);
				MaxStructurePoints = oSerialize.GetDouble((int)enumStrucSerialOrder.MaxStructurePoints);
				PercentDamageRedux = oSerialize.GetDouble((int)enumStrucSerialOrder.PercentDamageRedux);
				FixedDamageRedux = oSerialize.GetDouble((int)enumStrucSerialOrder.FixedDamageRedux);
				// Mass is written to the field directly rather than through the virtual Mass
				// setter.
				m_nMass = oSerialize.GetDouble((int)enumStrucSerialOrder.Mass);
			}


		//===== Public properties =====
			public double StructurePoints
			{
				get { return m_nStructurePoints; }
				set { m_nStructurePoints = value; }
			}

			public double MaxStructurePoints
			{
				get { return m_nMaxStructurePoints; }
				set { m_nMaxStructurePoints = value; }
			}

			public double PercentDamageRedux
			{
				get { return m_nPercentDamageRedux; }
				set { m_nPercentDamageRedux = value; }
			}

			public double FixedDamageRedux
			{
				get { return m_nFixedDamageRedux; }
				set { m_nFixedDamageRedux = value; }
			}

			public virtual double Mass
			{
				get { return m_nMass; }
				set
				{
					if (value == 0)
					{ m_nMass = value; }
					m_nMass = value;
				}
			}
	}
}
