/*
 * Bundles what one draw call needs: the screen rectangle to draw into, an entity to center on with
 * an offset, zoom, render type, editor and in-game screen selections, transparency and a base
 * colour. Callers either build one from all nine values or copy an existing instance and then
 * change properties. Window_Popup does this when it switches the render type for chassis items.
 * Every property reads and writes its field directly, with no range or null checks.
 */
using IxtaLia;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	#region RenderSettings class

	public class RenderSettings
	{
		#region Member variables

		private Rectangle		m_oAreaToDrawAt					= Rectangle.Empty;
		private Entity			m_oEntityToCenterOn				= null;
		private Vector2			m_vEntityOffset					= Vector2.Empty;
		private double			m_nZoomLevel					= 1;
		private enumRenderType	m_oRenderType;
		private double			m_nPercentTransparent			= 0;
		private Color			m_oBaseDrawColor				= Color.White;
		private enumEditorObject		m_nEditorDisplay;
		private enumGameScreen		m_nInGameScreen;

		#endregion

		#region Construction

		/// <summary>
		/// Copies every field from the given settings, so setters on the copy leave the source's
		/// struct fields unchanged. The entity is copied as a reference, so both instances still
		/// center on the same entity. A null source throws on the first property read.
		/// </summary>
		public RenderSettings(RenderSettings oSettingsToCopyFrom)
		{
			m_oAreaToDrawAt			= oSettingsToCopyFrom.AreaToDrawAt;
			m_oEntityToCenterOn		= oSettingsToCopyFrom.EntityToCenterOn;
			m_vEntityOffset			= oSettingsToCopyFrom.EntityOffset;
			m_nZoomLevel			= oSettingsToCopyFrom.ZoomLevel;
			m_oRenderType			= oSettingsToCopyFrom.RenderType;
			m_nPercentTransparent	= oSettingsToCopyFrom.PercentTransparent;
			m_oBaseDrawColor		= oSettingsToCopyFrom.BaseDrawColor;
			m_nEditorDisplay		= oSettingsToCopyFrom.EditorDisplay;
			m_nInGameScreen			= oSettingsToCopyFrom.InGameScreen;
		}

		/// <summary>
		/// The parameter order differs from the field order: the editor and in-game screen
		/// selections come before transparency and colour. Callers passing arguments by position
		/// must follow this signature.
		/// </summary>
		public RenderSettings(	Rectangle		oAreaToDrawAt,			Entity			oEntityToCenterOn,
								Vector2			vEntityOffset,			double			nZoomLevel,
								enumRenderType	oRenderType,			enumEditorObject	oEditorDisplay,
								enumGameScreen	oInGameScreen,			double			nPercentTransparent,
								Color			oBaseDrawColor)
		{
			m_oAreaToDrawAt			= oAreaToDrawAt;
			m_oEntityToCenterOn		= oEntityToCenterOn;
			m_vEntityOffset			= vEntityOffset;
			m_nZoomLevel			= nZoomLevel;
			m_oRenderType			= oRenderType;
			m_nPercentTransparent	= nPercentTransparent;
			m_oBaseDrawColor		= oBaseDrawColor;
			m_nEditorDisplay		= oEditorDisplay;
			m_nInGameScreen			= oInGameScreen;
		}

		#endregion

		public Rectangle AreaToDrawAt
		{
			set { m_oAreaToDrawAt = value; }
			get { return m_oAreaToDrawAt; }
		}

		public Entity EntityToCenterOn
		{
			set { m_oEntityToCenterOn = value; }
			get { return m_oEntityToCenterOn; }
		}

		public Vector2 EntityOffset
		{
			set { m_vEntityOffset = value; }
			get { return m_vEntityOffset; }
		}

		public double ZoomLevel
		{
			set { m_nZoomLevel = value; }
			get { return m_nZoomLevel; }
		}

		public enumRenderType RenderType
		{
			set { m_oRenderType = value; }
			get { return m_oRenderType; }
		}

		public double PercentTransparent
		{
			set { m_nPercentTransparent = value; }
			get { return m_nPercentTransparent; }
		}

		public Color BaseDrawColor
		{
			set { m_oBaseDrawColor = value; }
			get { return m_oBaseDrawColor; }
		}

		public enumEditorObject EditorDisplay
		{
			set { m_nEditorDisplay = value; }
			get { return m_nEditorDisplay; }
		}

		public enumGameScreen InGameScreen
		{
			set { m_nInGameScreen = value; }
			get { return m_nInGameScreen; }
		}
	}

	#endregion
}
