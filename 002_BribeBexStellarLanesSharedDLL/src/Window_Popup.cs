/*
 * Shows a floating window describing an item: a grey border, a thumbnail of the item in a shaded
 * box, its name, one line per special trait and one per extra property string. Display stores the
 * inputs, keeps the window on screen, and subscribes Render to the engine's after-forms render
 * event and to a mouse-moved callback. Dispose detaches both. The border height, computed by
 * GetBorderRect, grows with the number of text lines.
 */
using System;
using System.Collections;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class Window_Popup
	{
		#region Member variables

		private Vector2					m_vPosToDrawAt					= Vector2.Empty;
		private ArrayList				m_oProperties					= null;
		private Item					m_oItem							= null;
		private string					m_sGraphicKey					= "";
		private DSInputWrapper.CallbackMouseMoved
										m_oMouseMovedCallback			= null;
		#endregion

		#region Construction

		public Window_Popup()
		{
		}

		#endregion

		#region member functions

		/// <summary>
		/// A freshly built delegate removes the one Display added, because delegates on the same
		/// method and instance compare equal. The mouse callback is removed through the reference
		/// stored in Display.
		/// </summary>
		public void Dispose()
		{
			Globals.Inst().GameEngine.RenderAfterForms	-= new EventHandler(Render); 
			((DSInputWrapper)Globals.Inst().GameEngine.DirectInput).UnRegisterDelegate_MouseMoved(m_oMouseMovedCallback);
		}

		public void Display(Vector2 vPosToDrawAt, Item oItem, string sGraphicKey, ArrayList oProperties)
		{
			Rectangle oBorder = Rectangle.Empty;

			// A null key throws here; an empty key falls back to a fixed texture key.
			if (sGraphicKey.Length == 0)
			{
				sGraphicKey = "FloatingLoot2";
			}

			m_oProperties	= oProperties;
			m_vPosToDrawAt	= vPosToDrawAt;
			m_sGraphicKey	= sGraphicKey;
			m_oItem			= oItem;

			// GetBorderRect reads the property list and the item, so both must be stored before
			// this call.
			oBorder = GetBorderRect();

			// Clamps the position so the whole window fits on screen. With a 1024-wide screen and
			// the 300-wide border, an X of 900 becomes 724 and an X of -5 becomes 0. On a screen
			// smaller than the window, the Min step wins and the position goes negative.
			m_vPosToDrawAt.X	= DSMisc.Max(0, m_vPosToDrawAt.X);
			m_vPosToDrawAt.Y	= DSMisc.Max(0, m_vPosToDrawAt.Y);
			m_vPosToDrawAt.X	= DSMisc.Min(m_vPosToDrawAt.X, ((DSGraphicsWrapper)Globals.Inst().GameEngine).ScreenWidth - oBorder.Width);
			m_vPosToDrawAt.Y	= DSMisc.Min(m_vPosToDrawAt.Y, ((DSGraphicsWrapper)Globals.Inst().GameEngine).ScreenHeight - oBorder.Height);

			Globals.Inst().GameEngine.RenderAfterForms	+= new EventHandler(Render); 

			m_oMouseMovedCallback	= new DSInputWrapper.CallbackMouseMoved(MouseMoved);
			((DSInputWrapper)Globals.Inst().GameEngine.DirectInput).RegisterDelegate_MouseMoved(m_oMouseMovedCallback);
		}

		private bool MouseMoved(Vector2 vCurPos, MouseState oMouseStateData, bool[] baButtons)
		{
			return false;
		}

		private void Render(object sender, EventArgs e)
		{
			int			nYPos		= 0;
			double		nScale		= 0;
			Vector2		vPicSize	= new Vector2(60, 60);
			Rectangle	oItemRect	= Rectangle.Empty;
			Rectangle	oWindowRect	= Rectangle.Empty;

			Microsoft.DirectX.Direct3D.Font oTextFont = null;
			LoadedTexture oGraphic = null;
			ItemSpecialTrait oSpecialTrait = null;
			RenderSettings oRenderSetting = null;
			int nPad = 8;

			nYPos = (int)(m_vPosToDrawAt.Y + GobConstants.m_cBORDER_GRAY_TOPSIZE + nPad);

			((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderBorder(GetBorderRect(), GobConstants.m_cBORDER_GRAY);

			oGraphic = DSResourceManager.GetGlobalInstance().GetLoadedTexture(m_sGraphicKey);
			oItemRect = new Rectangle((int)m_vPosToDrawAt.X + 25, (int)m_vPosToDrawAt.Y + 28, (int)vPicSize.X, (int)vPicSize.Y);
			Color c	= GraphicConstants.m_cBASICCOLOR;
			c = Color.FromArgb(c.R + 50, c.G + 50, c.B + 50);
			((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderRect2D(oItemRect, c.ToArgb());

			// Shrinks the box on one axis when the graphic's longer side exceeds 60, then centres
			// the box in the 60 by 60 area. For example, a box reduced to 30 high moves down 15.
			if (oGraphic.Size.X > oGraphic.Size.Y && oGraphic.Size.X > vPicSize.X)
			{
				nScale = oGraphic.Size.Y / oGraphic.Size.X;
				oItemRect.Height = (int)(oItemRect.Height * nScale);
			}
			else if (oGraphic.Size.Y > oGraphic.Size.X && oGraphic.Size.Y > vPicSize.Y)
			{
				nScale = oGraphic.Size.X / oGraphic.Size.Y;
				oItemRect.Width = (int)(oItemRect.Width * nScale);
			}
			oItemRect.X += (int)((vPicSize.X - oItemRect.Width) / 2);
			oItemRect.Y += (int)((vPicSize.Y - oItemRect.Height) / 2);

			// Only the immediate base type is compared. Classes one level below Chassis get the
			// top-side view, while Chassis itself and deeper subclasses keep the module view.
			oRenderSetting = new RenderSettings(oItemRect, Globals.Inst().OurShip, new Vector2(0, 0), 1, enumRenderType.Modules, enumEditorObject.Unassigned, enumGameScreen.Editor, 0, System.Drawing.Color.White);
			if (m_oItem.GetType().BaseType == typeof(Chassis))
			{
				oRenderSetting.RenderType = enumRenderType.Topside;
			}

			m_oItem.RenderForEditor3D(oItemRect, oRenderSetting);
			oTextFont = DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT);
			((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderText(	oTextFont, 
				m_vPosToDrawAt.X + 100,
				nYPos , 
				System.Drawing.Color.White, 
				m_oItem.Name);
			nYPos += 40;
			for (int i = 0; i < m_oItem.SpecialTraits.Count; i++)
			{
				oSpecialTrait = (ItemSpecialTrait)m_oItem.SpecialTraits[i];
				((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderText(	m_vPosToDrawAt.X + 120,
					nYPos , 
					System.Drawing.Color.LightBlue, 
					oSpecialTrait.GetTraitDescription() + " - " + oSpecialTrait.Value.ToString("0.00"));
				nYPos += 20;
			}
			for (int i = 0; i < m_oProperties.Count; i++)
			{
				((DSGraphicsWrapper)Globals.Inst().GameEngine).RenderText(m_vPosToDrawAt.X + 120,
					nYPos , 
					System.Drawing.Color.LightBlue, 
					(string)m_oProperties[i]);
				nYPos += 20;
			}
		}

		/// <summary>
		/// Width is fixed at 300. Height is the larger of 162 and the sum of the border sizes, 16
		/// padding, 50, and 20 per trait or property line, matching the 20-pixel steps Render uses.
		/// </summary>
		private Rectangle GetBorderRect()
		{
			int nPad = 8;
			int nMinHeight = 162;
			Rectangle oRect = Rectangle.Empty;

			nMinHeight = DSMisc.Max(nMinHeight, GobConstants.m_cBORDER_GRAY_TOPSIZE + GobConstants.m_cBORDER_GRAY_BOTTOMSIZE + (nPad * 2) + 50 + (m_oProperties.Count + m_oItem.SpecialTraits.Count) * 20);
			oRect = new Rectangle((int)m_vPosToDrawAt.X, (int)m_vPosToDrawAt.Y, 300, nMinHeight);
			return oRect;
		}

		#endregion
	}
}
