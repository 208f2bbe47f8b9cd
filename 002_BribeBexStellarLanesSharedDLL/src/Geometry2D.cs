/*
 * Models 2D hit regions as circles, points and lines, with a base Region that stands for "no
 * region". HitTest dispatches on the exact runtime type of both regions and returns a RegionPoint
 * at the contact point, or null when they miss or the pair is not handled. Pairs are handled in
 * one direction only and the reverse order calls back with the arguments swapped, so circle code
 * serves point and line tests too. Because types are compared with GetType() ==, a class derived
 * from one of these would match none of the branches.
 */
using System;
using Microsoft.DirectX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Region
	{		
		public Region()
		{
		}

		/// <summary>
		/// The base region has no location and returns Vector2.Empty; circles and points return
		/// their center and lines their start point.
		/// </summary>
		public virtual Vector2 ConvertToPointLocation()
		{
			Vector2 vRtn = Vector2.Empty;

			return vRtn;
		}

		public virtual RegionPoint HitTest(Region oTestRegion)
		{
			if (this.GetType() == typeof(RegionCircle))
			{
				RegionCircle oCircle = (RegionCircle) this;
				if (oTestRegion.GetType() == typeof(RegionCircle))
				{
					RegionCircle oCircle2 = (RegionCircle) oTestRegion;
					// Overlap needs the center distance strictly below the sum of radii, so
					// circles that only touch do not hit.
					if (DSMath.Distance(oCircle.Center, oCircle2.Center) < oCircle.Radius + oCircle2.Radius)
					{
						float nTempX = 0;
						float nTempY = 0;
						float nRatio = 0;

						nTempX = oCircle2.Center.X - oCircle.Center.X;
						nTempY = oCircle2.Center.Y - oCircle.Center.Y;
						// The contact point lies on the line between centers at the first radius's
						// share of the sum; for A at (0,0) radius 2 and B at (4,0) radius 4, the
						// ratio is 2/6 and the point is (4/3, 0).
						nRatio = oCircle.Radius/(oCircle.Radius + oCircle2.Radius);
						Vector2 vTempResult = new Vector2((float)(oCircle.Center.X + nTempX * nRatio),(float) (oCircle.Center.Y + nTempY * nRatio));

						return new RegionPoint(vTempResult);
					}
				}
				else if (oTestRegion.GetType() == typeof(RegionPoint))
				{
					RegionPoint oPt = (RegionPoint) oTestRegion;
					// A point hits when strictly inside the radius and the result is the point
					// itself.
					if (DSMath.Distance(oCircle.Center, oPt.Center) < oCircle.Radius)
						return new RegionPoint(oPt.Center);
				}
				else if (oTestRegion.GetType() == typeof(RegionLine))
				{
					double nDistanceToLine = 0;
					double nDistanceFromLine = 0;
					double nAngle = 0;
					Vector2 vTempIntersect = Vector2.Empty;

					RegionLine oLine = (RegionLine) oTestRegion;
					// The helper returns the perpendicular distance and fills vTempIntersect with
					// the nearest point on the line, which is the base for the contact point.
					nDistanceFromLine = DSMath.GetDistanceToLineFromPoint(oLine.StartPt, oLine.StopPt, oCircle.Center, ref vTempIntersect);
					if (nDistanceFromLine < oCircle.Radius)
					{
						//We are close, see if we have a hit
						nDistanceToLine = Math.Sqrt(oCircle.Radius*oCircle.Radius - nDistanceFromLine*nDistanceFromLine);
						nAngle = DSMath.CalculateRadAngle(oLine.StartPt.X, -oLine.StartPt.Y, oLine.StopPt.X, -oLine.StopPt.Y);
						nAngle = nAngle + Math.PI;
						// The foot point is stepped by the half-chord along the line's angle plus
						// pi, with Y negated both when computing the angle and in the sine term.
						vTempIntersect = new Vector2((float)(vTempIntersect.X + Math.Cos(nAngle)*nDistanceToLine), (float)(vTempIntersect.Y - Math.Sin(nAngle)*nDistanceToLine));
						return new RegionPoint(vTempIntersect);
					}
				}
			}
			else if (this.GetType() == typeof(RegionPoint))
			{
				RegionPoint oPt = (RegionPoint) this;
				if (oTestRegion.GetType() == typeof(RegionCircle))
				{
					RegionCircle oCircle = (RegionCircle) oTestRegion;
					return oCircle.HitTest(this);
				}
				else if (oTestRegion.GetType() == typeof(RegionPoint))
				{					
					RegionPoint oPt2 = (RegionPoint) oTestRegion;
					// Points must be exactly equal to hit, with no tolerance.
					if (oPt.Center == oPt2.Center)
						return new RegionPoint(oPt2.Center);
				}
				else if (oTestRegion.GetType() == typeof(RegionLine))
				{
					double nDistanceFromLine = 0;
					Vector2 vTempIntersect = Vector2.Empty;

					RegionLine oTestLine = (RegionLine) oTestRegion;
					nDistanceFromLine = DSMath.GetDistanceToLineFromPoint(oTestLine.StartPt, oTestLine.StopPt, oPt.Center, ref vTempIntersect);
					// A point counts as on a line when within 0.01 of it.
					if (nDistanceFromLine < 0.01)
						return new RegionPoint(oPt.Center);
				}
			}
			else if (this.GetType() == typeof(RegionLine))
			{
				// Line against circle or point is answered by the other region's test; line
				// against line falls through to null.
				if (oTestRegion.GetType() == typeof(RegionCircle))
				{
					RegionCircle oCircle = (RegionCircle) oTestRegion;
					return oCircle.HitTest(this);
				}
				else if (oTestRegion.GetType() == typeof(RegionPoint))
				{
					RegionPoint oPt = (RegionPoint) oTestRegion;
					return oPt.HitTest(this);
				}
			}

			return null;
		}

		/// <summary>
		/// Both null and a plain Region instance count as empty, so a bare Region works as a "no
		/// region" value.
		/// </summary>
		public static bool IsEmpty(Region oRegion)
		{
			if (oRegion == null || oRegion.GetType() == typeof(Region))
				return true;
			else
				return false;
		}
	}
	//class RegionCircle
	public class RegionCircle : Region
	{		
		//Properties
		public Vector2 Center
		{
			get {return m_vCenter;}
		}
		public float Radius
		{
			get {return m_nRadius;}
		}
		
		//Methods
		public RegionCircle(Vector2 vCenter, float nRadius)
		{
			m_vCenter = vCenter;
			m_nRadius = nRadius;
		}

		public override Vector2 ConvertToPointLocation()
		{
			Vector2 vRtn = Center;

			return vRtn;
		}

		//Member Variables
		private float m_nRadius;
		private Vector2 m_vCenter = Vector2.Empty;
	}

	public class RegionPoint : Region
	{
		public RegionPoint(Vector2 vCenter)
		{
			m_vCenter = vCenter;
		}

		//Properties
		public Vector2 Center
		{
			get {return m_vCenter;}
		}

		//Methods
		public override Vector2 ConvertToPointLocation()
		{
			Vector2 vRtn = Center;

			return vRtn;
		}

		//Member Variables
		private Vector2 m_vCenter = Vector2.Empty;
	}

	public class RegionLine : Region
	{
		public RegionLine(Vector2 vStartPt, Vector2 vStopPt)
		{
			m_vStartPt = vStartPt;
			m_vStopPt = vStopPt;
		}

		//Properties
		public Vector2 StartPt
		{
			get {return m_vStartPt;}
		}
		public Vector2 StopPt
		{
			get {return m_vStopPt;}
		}
	
		//Methods
		public override Vector2 ConvertToPointLocation()
		{
			Vector2 vRtn = m_vStartPt;

			return vRtn;
		}

		//Member Variables
		private Vector2 m_vStartPt = Vector2.Empty;
		private Vector2 m_vStopPt = Vector2.Empty;
	}
}
