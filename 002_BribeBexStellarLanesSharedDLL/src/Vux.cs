/*
 * A Vux intercepter AIEntity carrying a limpit launcher, a laser and three generic modules. After
 * base steering, on the server it launches limpits within 900 units at most about once a second.
 * On client and server alike, it keeps its laser on while aimed within 0.2 rad and under 500
 * units.
 */
using System.Drawing;
using Microsoft.DirectX;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Vux : AIEntity
	{
		Vector2		m_vSize = new Vector2(38.0f, 57.0f);
		double		m_nTimeSinceLastLimpitLaunch = 0.0f;

		public Vux() : base()
		{ 
			this.ShipTexture = "VuxChassis";
			this.Size = this.m_vSize;
			this.BaseChassis.StructurePoints = 50.0f;
			this.BaseChassis.MaxStructurePoints = this.BaseChassis.StructurePoints;
			this.FixedDamageRedux = 5.0;
			this.PercentDamageRedux = 0.1;
			this.UseThrustPS = true;
			this.LootID = LootConstants.m_cVUX;
			this.EXPValue = 100;
			
			this.TimeBetweenShots = 5.0f + DSMisc.GetRnd() * 2.0f - 1.0f;
			this.MaxAngularVel = 4.0f + DSMisc.GetRnd() * 2.0f - 1.0f;
			this.MaxVelocity = 100.0f + DSMisc.GetRnd() * 40.0f - 20.0f;

			this.AddModuleToEntity(typeof(LimpitLauncher));
			this.AddModuleToEntity(typeof(VuxLazer));

			this.AddModuleToEntity(0);
			this.AddModuleToEntity(1);
			this.AddModuleToEntity(1);
		}

		public override void Advance(Session oSession, double nElapsedTime)
		{
			LimpitLauncher			oLauncher = null;
			VuxLazer				oLazer = null;
			double					nDist = 0.0f;
			double					nAngDiff = 0.0f;

			base.Advance (oSession, nElapsedTime);

			if((this.CurrentTarget != null) && (!this.IsDead))
			{
				nDist = DSMath.Distance((double)this.Pos.X, (double)this.Pos.Y, 
					(double)(this.CurrentTarget.Pos.X), (double)(this.CurrentTarget.Pos.Y));
				nAngDiff = this.GetAngleDiffToPrey();

				// The launch timer only advances while the ship is alive and has a target.
				this.m_nTimeSinceLastLimpitLaunch += nElapsedTime;

				if((nDist < 900.0f) && Globals.Inst().IAmTheServer && (this.m_nTimeSinceLastLimpitLaunch > 1.0))
				{
					this.m_nTimeSinceLastLimpitLaunch = 0.0f;
					oLauncher = (LimpitLauncher)(this.GetModuleByType(typeof(LimpitLauncher)));
					oLauncher.Fire(oSession);
				}

				oLazer = ((VuxLazer)this.GetModuleByType(typeof(VuxLazer)));
				// Laser state is set every tick; StopFiring is called whenever the aim or range
				// test fails.
				if((nAngDiff < 0.2f) && (nDist < 500.0f))
				{	
					oLazer.StartFiring(nElapsedTime);
				}
				else
				{
					oLazer.StopFiring(nElapsedTime);
				}
			}
		}

		public override string Name
		{
			get
			{
				return "Vux Intercepter";
			}
		}
	}
}
