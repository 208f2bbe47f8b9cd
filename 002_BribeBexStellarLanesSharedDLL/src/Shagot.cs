/*
 * A Shagot fighter AIEntity with a plasma launcher and two generic modules; on the server it fires
 * at its current target at most once a second, when roughly facing it at close range.
 */
using System.Drawing;
using Microsoft.DirectX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Shagot : AIEntity
	{
		private Vector2		m_vSize = new Vector2(40.0f, 30.0f);
		/// <summary>
		/// This class keeps its own shot timer, separate from the private one in AIEntity; this one
		/// gates firing.
		/// </summary>
		private double		m_nTimeSinceLastShot = 0.0f;

		public Shagot() : base()
		{ 
			this.ShipTexture = "Shagot";
			this.Size = this.m_vSize;
			this.BaseChassis.StructurePoints = 100.0f;
			this.BaseChassis.MaxStructurePoints = this.BaseChassis.StructurePoints;
			this.FixedDamageRedux = 10.0;
			this.PercentDamageRedux = 0.5;
			this.LootID = LootConstants.m_cSHAGOT;
			this.EXPValue = 75;
							
			this.TimeBetweenShots = 3.0f + DSMisc.GetRnd() * 2.0f - 1.0f;
			this.MaxAngularVel = 4.0f + DSMisc.GetRnd() * 2.0f - 1.0f;
			this.MaxVelocity = 200.0f + DSMisc.GetRnd() * 60.0f - 30.0f;

			this.AddModuleToEntity(typeof(UrquanPlasmaLauncher));
			this.GetModuleByType(typeof(UrquanPlasmaLauncher));
			this.AddModuleToEntity(0);
			this.AddModuleToEntity(1);
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			UrquanPlasmaLauncher		oLauncher = null;
			double						nDist = 0.0f;
			double						nAngDiff = 0.0f;

			base.Advance (oSession, nElapsedTime);

			this.m_nTimeSinceLastShot += nElapsedTime;

			// The timer resets on every check that has a target, even when the angle or range test
			// then skips the shot.
			if((this.m_nTimeSinceLastShot >= 1.0f) && (this.CurrentTarget != null) && Globals.Inst().IAmTheServer)
			{
				this.m_nTimeSinceLastShot = 0.0f;

				nAngDiff = this.GetAngleDiffToPrey();
				nDist = DSMath.Distance((double)this.Pos.X, (double)this.Pos.Y, 
					(double)(this.CurrentTarget.Pos.X), (double)(this.CurrentTarget.Pos.Y));
				// Fires only within 0.35 rad of the target and under 500 units away.
				if((nAngDiff < 0.35f) && (nDist < 500.0f))
				{
					oLauncher = (UrquanPlasmaLauncher)(this.GetModuleByType(typeof(UrquanPlasmaLauncher)));
					oLauncher.Fire(oSession);
				}
			}
		}

		public override string Name
		{
			get
			{
				return "Shagot Fighter";
			}
		}
	}
}
