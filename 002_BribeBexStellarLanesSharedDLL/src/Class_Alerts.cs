/*
 * Keeps an ordered list of text alerts that appear low on the screen, climb upward, stack without
 * overlapping, hold, then fade out and are removed. The constructor registers the bold alert font
 * with the global resource manager. AddMessage appends an alert, Advance moves each alert and
 * steps its state, and RenderAfterForms draws each one with an alpha taken from that state. Alert
 * is the plain record the manager changes in place, so Advance must run between renders for alerts
 * to move, fade and disappear.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// AlertManager is the menace that handles the alerts that get posted up in the basic interface
	/// </summary>
	public class AlertManager
	{
		private const string m_cALERTMESHKEY = "AlertManager - $ Font";
		/// <summary>
		/// Serves both as the font face name and as the key the font is stored and fetched under in
		/// the global resource manager.
		/// </summary>
		private const string m_cALERTFONTKEY = "Arial";
		/// <summary>
		/// These limits are compared with Alert.ElapsedTime, which Advance grows at twice the
		/// passed time, so the 15 rising units pass after 7.5 units of passed time.
		/// </summary>
		private const double m_cRISINGFADEINTIMEINSECONDS = 1.0;
		private const double m_cRISINGTIMEINSECONDS = 15.0;
		private const double m_cFADETIMEINSECONDS = 2.0;
		/// <summary>
		/// Screen Y, growing downward, at which a rising alert stops climbing; fading alerts keep
		/// moving past it.
		/// </summary>
		private const double m_cMINHIGHT = 175;

		private double m_nElapsedTime = 0;
		private DSGameEngine m_oGameEngine = null;
		private ArrayList m_oAlerts = new ArrayList();


		public AlertManager(DSGameEngine oGameEngine)
		{
			Microsoft.DirectX.Direct3D.Font fontAlert = null;
			int nLocationHeight = 0;

			this.m_oGameEngine = oGameEngine;
			nLocationHeight = this.m_oGameEngine.GetFontSize(10);

			fontAlert = new Microsoft.DirectX.Direct3D.Font(m_oGameEngine.Direct3DDevice, nLocationHeight, 0, 
				FontWeight.Bold, 1, false, CharacterSet.Default, Precision.Default, 
				FontQuality.Default, PitchAndFamily.DefaultPitch, m_cALERTFONTKEY);

			DSResourceManager.GetGlobalInstance().AddFont(m_cALERTFONTKEY, fontAlert);
		}


		public void AddMessage(string sMessage)
		{
			Alert oNextAlert = new Alert();
			// A new alert starts at 80% of screen height, e.g. Y 480 on a 600-pixel screen, and
			// its State keeps the enum's default value.
			oNextAlert.Y = m_oGameEngine.ScreenHeight * 0.8f;
			oNextAlert.Message = sMessage;
			oNextAlert.ElapsedTime = 0;
			m_oAlerts.Add(oNextAlert);
		}


		//ATTN: The boundries of each alert are very off depending on if they are in fixed res
		//      mode or not
		public void Advance(double nElapsedTime)
		{
			Alert oCurAlert = null;
			long nFontSpaceing = 4;
			this.m_nElapsedTime += nElapsedTime * 2;


			for(int a=0; a<this.m_oAlerts.Count; a++)
			{
				oCurAlert = (Alert)m_oAlerts[a];
				// Timers run at double speed: a call with 0.5 adds 1.0.
				oCurAlert.ElapsedTime += nElapsedTime * 2;
				if( (oCurAlert.State == enumAlertState.Fading) || 
					oCurAlert.Y > m_cMINHIGHT )
				{
					// Climbs 360 pixels per unit of passed time, e.g. 180 for 0.5.
					oCurAlert.Y -= nElapsedTime * 90 * 4;
				}
				// Keeps alerts stacked in list order: each must sit at least one font height plus
				// 4 pixels below the one before it, so a newer alert is held back rather than
				// overlapping.
				if(a > 0 && oCurAlert.Y < (((Alert)this.m_oAlerts[a-1]).Y + 
					DSResourceManager.GetGlobalInstance().GetFontSize().Y + nFontSpaceing))
				{
					oCurAlert.Y = ((Alert)this.m_oAlerts[a-1]).Y + 
						DSResourceManager.GetGlobalInstance().GetFontSize().Y + nFontSpaceing;
				}
				if(oCurAlert.State == enumAlertState.Rising && oCurAlert.ElapsedTime > m_cRISINGTIMEINSECONDS)
				{
					oCurAlert.State = enumAlertState.Fading;
					oCurAlert.ElapsedTime = 0;
				}
				else if(oCurAlert.State == enumAlertState.Fading && oCurAlert.ElapsedTime > m_cFADETIMEINSECONDS)
				{
					this.m_oAlerts.RemoveAt(a);
					// Steps back so the alert that slid into this slot is not skipped.
					a--;
				}
			}
		}

		public void RenderAfterForms()
		{
			Alert oCurAlert = null;
			Matrix mxWorld  = Matrix.Identity;
			int nAlpha = 0;
			m_oGameEngine.CaptureStateBlock("Alerts Manager");

			for(int a=0; a<this.m_oAlerts.Count; a++)
			{
				oCurAlert = (Alert)m_oAlerts[a];

				if(oCurAlert.State == enumAlertState.Fading)
				{
					// Alpha falls linearly from 255 to 0 over the fade, e.g. 0.5 into it gives 255
					// * 0.75, rounded to 191.
					nAlpha = Convert.ToInt32(255 * (1 - oCurAlert.ElapsedTime / m_cFADETIMEINSECONDS));
				}
				else if(oCurAlert.State == enumAlertState.Rising)
				{
					// Rising alerts fade in over their first time unit, then stay opaque; an alert
					// in neither state reuses the previous alert's alpha.
					if(oCurAlert.ElapsedTime >= m_cRISINGFADEINTIMEINSECONDS)
					{
						nAlpha = 255;
					}
					else
					{
						nAlpha = Convert.ToInt32(255 * (oCurAlert.ElapsedTime / m_cRISINGFADEINTIMEINSECONDS));
					}
				}
				
                // Four black copies offset one pixel diagonally around (10, Y) form an outline
                // behind the colored copy drawn last.
                DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(
                    m_oGameEngine.SpriteEngine,
                    oCurAlert.Message,
                    new Rectangle(9,(int)oCurAlert.Y - 1, 0 ,0),
                    DrawTextFormat.NoClip, Color.FromArgb(nAlpha,0,0,0));
                DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(
                    m_oGameEngine.SpriteEngine,
                    oCurAlert.Message,
                    new Rectangle(9, (int)oCurAlert.Y + 1, 0, 0),
                    DrawTextFormat.NoClip, Color.FromArgb(nAlpha, 0, 0, 0));
                DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(
                    m_oGameEngine.SpriteEngine,
                    oCurAlert.Message,
                    new Rectangle(11, (int)oCurAlert.Y - 1, 0, 0),
                    DrawTextFormat.NoClip, Color.FromArgb(nAlpha, 0, 0, 0));
                DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(
                    m_oGameEngine.SpriteEngine,
                    oCurAlert.Message,
                    new Rectangle(11,(int)oCurAlert.Y + 1,0,0),
                    DrawTextFormat.NoClip, Color.FromArgb(nAlpha, 0, 0, 0));
                DSResourceManager.GetGlobalInstance().GetFont(m_cALERTFONTKEY).DrawText(
                    m_oGameEngine.SpriteEngine,
                    oCurAlert.Message,
                    new Rectangle(10,(int)oCurAlert.Y,0,0),
                    DrawTextFormat.NoClip, Color.FromArgb(nAlpha, 71, 94, 116));
			}

			m_oGameEngine.ApplyStateBlock("Alerts Manager");
		}

		public void Clear()
		{
			// Replaces the list rather than emptying it, so a list taken earlier from Alerts keeps
			// its alerts.
			m_oAlerts = new ArrayList();
		}

		/// <summary>
		/// Returns the live list, so callers' changes affect what Advance and RenderAfterForms see.
		/// </summary>
		public ArrayList Alerts
		{
			get{return m_oAlerts;}
		}

		public DSGameEngine GameEngine
		{
			get{return m_oGameEngine;}
			set{m_oGameEngine = value;}
		}
	}


	public class Alert
	{
		private double m_nY = 0;
		private double m_nElapsedTime = 0;
		private enumAlertState m_nState;
		private string m_sMessage = "";

		public Alert(){}

		public double Y
		{
			get{return m_nY;}
			set{m_nY = value;}
		}

		public string Message
		{
			get{return m_sMessage;}
			set{m_sMessage = value;}
		}

		public double ElapsedTime
		{
			get{return m_nElapsedTime;}
			set{m_nElapsedTime = value;}
		}

		public enumAlertState State
		{
			get{return m_nState;}
			set{m_nState = value;}
		}
	}
}
