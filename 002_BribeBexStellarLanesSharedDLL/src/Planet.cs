/*
 * Describes a large, damage-immune planet of fixed size 550 and mass 500. It draws as a 22-frame
 * animated texture, and its collision circle has radius 275.
 */
using System.Collections;
using System.Drawing;

using IxtaLia;

using DirectX = Microsoft.DirectX;



namespace BribeBex.StellarLanes.SharedDLL {
	public class Planet : SuperMass {
		private DirectX.Vector2 m_vSize = new DirectX.Vector2(550, 550);

		public Planet() {
			Mass = 500;
			MinRadius = 500;
			EntityType = enumEntityType.Astrological;
		}

		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere) {
			return 0;
		}
		/// <summary>
		/// Reports a fixed delay of 30 between lite sends.
		/// </summary>
		public override double DelayBetweenLiteSends() {
			return 30;
		}

		public override void Render(RenderSettings oRenderSettings) {
			string sTexture = "";
			int nFrame = 0;
			DirectX.Vector2 vScreenPt = DirectX.Vector2.Empty;
			DirectX.Vector2 vVector = DirectX.Vector2.Empty;
			Rectangle oScreenRectangle = Rectangle.Empty;


			if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor) {

				// The anchor is the world upper-left corner, with Y pointing up, at (X - 275, Y +
				// 275).
				vVector = new DirectX.Vector2((float)(Pos.X - m_vSize.X / 2), (float)(Pos.Y + m_vSize.Y / 2));
				vScreenPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, vVector);
				// The frame is the application time modulo 22; a time of 47.3 gives frame 3, which
				// is "Earth_3".
				nFrame = (int)(Globals.Inst().GameEngine.AppTime % 22);
				sTexture = "Earth_" + nFrame.ToString();
				oScreenRectangle = new Rectangle(
											(int)vScreenPt.X,
											(int)vScreenPt.Y,
											(int)(m_vSize.X * oRenderSettings.ZoomLevel),
											(int)(m_vSize.Y * oRenderSettings.ZoomLevel)
												);
				Globals.Inst().GameEngine.RenderTexture2D(sTexture, Rectangle.Empty, oScreenRectangle, DirectX.Vector2.Empty, 0, oRenderSettings.PercentTransparent, false, oRenderSettings.BaseDrawColor.ToArgb());
			}
		}
		public override ArrayList GetRegions() {
			ArrayList oRetval = new ArrayList();
			RegionCircle oShipBody = new RegionCircle(new DirectX.Vector2((float)MostUpToDateLoc.Pos.X, (float)MostUpToDateLoc.Pos.Y), (float)(m_vSize.X / 2));

			oRetval.Add(oShipBody);

			return (oRetval);
		}
	}
}
