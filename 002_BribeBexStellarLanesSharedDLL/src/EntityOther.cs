/*
 * Beacon entities that stay fixed in place, blink through a four-step colour cycle, and remove
 * themselves once dead.
 */
using System.Collections;
using Microsoft.DirectX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public enum enumChassisDirection
	{
		Up = 0,
		Right,
		Down,
		Left
	}

	public class Becon : Entity
	{
		private const double	m_cBLINKSPEED = 0.75;
		private Vector2			m_vSize = new Vector2(10.0f, 10.0f);
		/// <summary>
		/// Seconds gathered toward the next colour step; it starts at a random point so beacons
		/// blink out of step.
		/// </summary>
		private double			m_nTimeTillChange = 0.0;
		/// <summary>
		/// Step counter; only its value modulo 4 matters.
		/// </summary>
		private int				m_nColor = 0;

		public Becon() : base()
		{
			this.EntityType = enumEntityType.Effect;
			m_nColor = DSMisc.GetRnd(0, 3);
			this.m_nTimeTillChange = DSMisc.GetRnd(0.0f, Becon.m_cBLINKSPEED);
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			base.Advance (oSession, nElapsedTime);
			
			this.Vel = new Vector2(0.0f, 0.0f);
			m_nTimeTillChange += nElapsedTime;
			if(m_nTimeTillChange > m_cBLINKSPEED)
			{
				m_nTimeTillChange = 0.0f;
				m_nColor++;
			}
			
			if(this.IsDead)
			{
				oSession.RemoveEntity(this);
			}
		}

		public override void Render(RenderSettings oRenderSettings)
		{
			string			sTextureKey = string.Empty;

			base.Render(oRenderSettings);
		
			// Steps 1 and 3 light green and red and steps 0 and 2 show the normal texture, so lit
			// frames alternate with plain ones.
			if(m_nColor % 4 == 1) 
			{
				sTextureKey = "Becon_Green";
			}
			else if(m_nColor % 4 == 3)
			{
				sTextureKey = "Becon_Red";
			}
			else
			{			
				sTextureKey = "Becon_Normal";
			}

			this.RenderSimple(oRenderSettings, sTextureKey, new Vector2(10.0f, 10.0f));
		}

		public override ArrayList GetRegions()
		{
			ArrayList				alRegions = new ArrayList();
			RegionCircle			oRegion = new RegionCircle(new Vector2(this.MostUpToDateLoc.Pos.X, this.MostUpToDateLoc.Pos.Y), this.m_vSize.X / 2.0f);

			alRegions.Add(oRegion);
			return alRegions;
		}

		public override double DelayBetweenLiteSends()
		{
			return 60f;
		}

		public override double DelayBetweenFullSends()
		{
			return 30.0f;
		}

		/// <summary>
		/// Sets the accumulator directly, so callers can line up or stagger the blinking.
		/// </summary>
		public void SetOffset(double nOffset)
		{
			this.m_nTimeTillChange = nOffset;
		}
	}
}
