/*
 * Turns a dropped Item into a small entity that drifts, slows and spins in space until a ship
 * picks it up. On the server, a collision with any entity that can pick up items sends the item to
 * that entity's owner and removes the loot from the session. The item travels inside the loot's
 * serialized data by its type name, and DeSerialize rebuilds it through reflection. Render, Name
 * and the other overrides read the item, so ItemToBeReceived must be set before the loot is drawn
 * or sent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;

using IxtaLia;

using DirectX = Microsoft.DirectX;
using DirectInput = Microsoft.DirectX.DirectInput;



namespace BribeBex.StellarLanes.SharedDLL {
	public class FloatingLoot : Entity {
		/// <summary>
		/// Fraction of velocity lost per unit of elapsed time; used in Advance.
		/// </summary>
		private const double m_cDRAGSPEED = 0.1;

		private Item m_oItemToBeReceived;
		/// <summary>
		/// World size of the loot; the collision circle's radius is half of Y, which is 10.
		/// </summary>
		private DirectX.Vector2 m_vSize = new DirectX.Vector2(20, 20);

		public FloatingLoot() {
			double nStartVelocity = 25;

			EntityType = enumEntityType.Loot;

			// Spin is random around zero.
			AngularMomentum = DSMisc.GetRnd() * 1 - 0.5;
			RecoilsAfterCollision = false;
			// Each velocity component is GetRnd() * 50 - 25; for example, 0.8 gives 15 and 0.2
			// gives -15.
			Vel = new DirectX.Vector2((float)(DSMisc.GetRnd() * nStartVelocity * 2 - nStartVelocity), (float)(DSMisc.GetRnd() * nStartVelocity * 2 - nStartVelocity));
		}


		public override void Advance(Session oSession, double nElapsedTime) {
			base.Advance(oSession, nElapsedTime);

			// Drag scales both components by (1 - 0.1 * elapsed); an elapsed time of 0.5 keeps 95%
			// of the speed.
			Vel = new DirectX.Vector2((float)(Vel.X * (1 - m_cDRAGSPEED * nElapsedTime)), (float)(Vel.Y * (1 - m_cDRAGSPEED * nElapsedTime)));

			if (TotalElapsedTime > 45) {
				StartFadeout(5);	// Eventually stop floating around.
			}
		}
		/// <summary>
		/// Loot takes no damage, so weapons never destroy it.
		/// </summary>
		public override double DealDamage(Session oSession, Entity oEntityDealingDamage, double nAmount, Region oDamageWhere) {
			return 0;
		}
		public override bool Collision(Session oSession, Entity oCollidedWith, double nElapsedTime, RegionPoint oCollisionRegion) {

			base.Collision(oSession, oCollidedWith, nElapsedTime, oCollisionRegion);

			// Only the server hands out loot, so each item is given once; clients run only the
			// base collision.
			if (Globals.Inst().IAmTheServer && oCollidedWith.CanPickUpItems) {

				NetMsg.Send_EntityReceivesLoot(Globals.Inst().GameEngine.DirectPlay, oCollidedWith.OwnerSocketID, oSession, m_oItemToBeReceived);
				oSession.RemoveEntity(this);

			}


			// Don't continue to collide to this thing:
			return (false);
		}

		public override ArrayList GetRegions() {

			RegionCircle oShipBody = null;
			ArrayList oRetval = new ArrayList();

			// The circle is centred on the most up-to-date location, not on Pos as Render uses.
			oShipBody = new RegionCircle(MostUpToDateLoc.Pos, m_vSize.Y / 2);
			oRetval.Add(oShipBody);

			return (oRetval);
		}
		public override void Render(RenderSettings oRenderSettings) {
			string sTexture = string.Empty;
			DirectX.Vector2 vScreenPtUpperLeft = DirectX.Vector2.Empty;
			DirectX.Vector2 vScreenPtLowerRight = DirectX.Vector2.Empty;
			DirectX.Vector2 vScreenSize = DirectX.Vector2.Empty;
			Rectangle oScreenRectangle = Rectangle.Empty;
			bool[] bKeys = null;
			Color oDrawColor = Color.White;


			// Drawn only in the topside view and never in the editor.
			if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor) {

				// The two corners are converted separately so the rectangle follows the current
				// zoom.
				vScreenPtUpperLeft = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, new DirectX.Vector2(Pos.X - m_vSize.X / 2, Pos.Y - m_vSize.Y / 2));
				vScreenPtLowerRight = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, new DirectX.Vector2(Pos.X + m_vSize.X / 2, Pos.Y + m_vSize.Y / 2));
				vScreenSize = new DirectX.Vector2(vScreenPtLowerRight.X - vScreenPtUpperLeft.X, vScreenPtLowerRight.Y - vScreenPtUpperLeft.Y);
				oScreenRectangle = new Rectangle((int)vScreenPtUpperLeft.X, (int)vScreenPtUpperLeft.Y, (int)vScreenSize.X, (int)vScreenSize.Y);

				// Item classes other than the four below keep an empty texture name and a white
				// tint.
				if (m_oItemToBeReceived.ItemClass == enumItemClass.Normal) {
					oDrawColor = Color.White;
					sTexture = "FloatingLoot_Normal";
				}
				else if (m_oItemToBeReceived.ItemClass == enumItemClass.Charged) {
					oDrawColor = Color.FromArgb(216, 117, 0); // Orange
					sTexture = "FloatingLoot_Other";
				}
				else if (m_oItemToBeReceived.ItemClass == enumItemClass.SuperCharged) {
					oDrawColor = Color.LightBlue;
					sTexture = "FloatingLoot_Other";
				}
				else if (m_oItemToBeReceived.ItemClass == enumItemClass.Legacy) {
					oDrawColor = Color.Gold;
					sTexture = "FloatingLoot_Other";
				}

				// The sprite rotates about its own centre by Angle plus a quarter turn, and the
				// more transparent of the view setting and the fadeout wins.
				Globals.Inst().GameEngine.RenderTexture2D(sTexture, Rectangle.Empty, oScreenRectangle, new DirectX.Vector2(vScreenSize.X / 2, vScreenSize.Y / 2), Angle + System.Math.PI / 2, DSMisc.Max(oRenderSettings.PercentTransparent, FadeoutTransparency()), false, oDrawColor.ToArgb());


				// Ctrl key display text:
				Globals.Inst().GameEngine.DirectInput.GetKeyboardState(ref bKeys);
				if (bKeys[(int)DirectInput.Key.LeftControl] || bKeys[(int)DirectInput.Key.RightControl]) {
					// Text is shifted left by 1.25 pixels per character of the name; an
					// 8-character name starts 10 pixels left of the sprite.
					Globals.Inst().GameEngine.RenderText(oScreenRectangle.Left - (m_oItemToBeReceived.Name.Length / 2.0) * 2.5, oScreenRectangle.Top + 10, oDrawColor, m_oItemToBeReceived.Name);
				}

			}

		}

		public override DSSerialize Serialize(Session oSession) {
			DSSerialize oRetval = new DSSerialize();

			oRetval.Set(0, base.Serialize(oSession));
			// The short type name lets DeSerialize find the item's class again.
			oRetval.Set(1, m_oItemToBeReceived.GetType().Name);
			oRetval.Set(2, ((Item)m_oItemToBeReceived).Serialize(oSession));

			return oRetval;
		}
		public override void DeSerialize(Session oSession, DSSerialize oSerialize) {
			Assembly oAssem = null;
			Type oItemTypeReference = null;
			object[] oParams = new object[] { };
			string sItemType = "";

			base.DeSerialize(oSession, (DSSerialize)oSerialize.Get(0));
			sItemType = oSerialize.GetString(1);

			try {
				oAssem = Assembly.Load("StellarLanes");

				oItemTypeReference = oAssem.GetType("BribeBex.StellarLanes.SharedDLL." + sItemType);

				// Chassis, direct Module subclasses and their subclasses are built with one null
				// argument as the parent; other items use the parameterless constructor.
				if (oItemTypeReference.BaseType == typeof(Chassis) || oItemTypeReference.BaseType == typeof(Module) || oItemTypeReference.BaseType.BaseType == typeof(Module)) {
					// Items like this will need a default parent (otherwise exceptions get thrown):
					oParams = new object[] { null };
				}

				m_oItemToBeReceived = (Item)Activator.CreateInstance(oItemTypeReference, oParams);

				m_oItemToBeReceived.DeSerialize(oSession, (DSSerialize)oSerialize.Get(2));
			}
			catch (Exception e) {
				// Any failure is reported, and the loot is left without a rebuilt item.
				DSMisc.ShowErrors(e);
			}
		}

		public Item ItemToBeReceived {
			get { return (m_oItemToBeReceived); }
			set { m_oItemToBeReceived = value; }
		}

		public override string Name {
			get { return (m_oItemToBeReceived.Name); }
		}
	}
}
