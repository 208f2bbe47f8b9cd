using System;
using System.Drawing;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for WaveManager.
	/// </summary>
	public class WaveManager
	{
		private const double m_cTIMETODISPLAYWAVE = 4;
		private const double m_cTIMETOFADEOUT = 3;

		private DSGameEngine m_oGameEngine = null;

		private double m_nCurrentTime = 0;
		/// <summary>
		/// Starting at -20 makes the first server check run on the first Advance, since the gap is
		/// then over 20 seconds.
		/// </summary>
		private double m_nTimeOfLastWaveCheck = -20;

		// should we try to periodically create new waves
		private bool m_bActive = true;

		private long m_nCurrentWave = 0;

		private bool m_bHaveNotifiedPlayerOfCurrentWave = false;

		// These entities comprise the current wave, they all must be dead before the next
		//  one is spawned
		private DSSortedList m_oEntitysForWave = new DSSortedList();

		private bool m_bDisplayingWaveMsg = false;
		private double m_nTimeOfMsgDisplayStart = 0;
		private string m_sWaveMsg = string.Empty;

		public WaveManager()
		{
		}

		public void Render2DAfterForms()
		{
			string sDesc = string.Empty;
			Color oColor = Color.White;
			double nTimeLengthOfMsgDisplay =0;
			Microsoft.DirectX.Direct3D.Font oFont = null;

			if (m_bDisplayingWaveMsg)
			{
				nTimeLengthOfMsgDisplay = m_nCurrentTime - m_nTimeOfMsgDisplayStart;
				if (nTimeLengthOfMsgDisplay < m_cTIMETODISPLAYWAVE)
				{
					oColor = GraphicConstants.m_cBASICCOLOR;
				}
				else
				{
					// Alpha falls in a straight line from 255 to 0 over the fade time; for
					// example, 5.5 s after the message starts the alpha is (3 - 1.5) / 3 * 255 =
					// 127.
					oColor = Color.FromArgb((int)(((m_cTIMETOFADEOUT - (nTimeLengthOfMsgDisplay - m_cTIMETODISPLAYWAVE)) /  m_cTIMETOFADEOUT) * 255),
												GraphicConstants.m_cBASICCOLOR.R,
												GraphicConstants.m_cBASICCOLOR.G,
												GraphicConstants.m_cBASICCOLOR.B);
				}

				// display msg for while
				oFont = DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONTBIG);
				// The text is centered using a guessed 20 pixels per character, so it is only
				// roughly centered.
				Globals.Inst().GameEngine.RenderText(oFont, Globals.Inst().GameEngine.ScreenWidth / 2d - (m_sWaveMsg.Length /2d * 20),100, oColor, m_sWaveMsg);


				// show description
				sDesc = GetWaveDescription(m_nCurrentWave);
				Globals.Inst().GameEngine.RenderText(oFont, Globals.Inst().GameEngine.ScreenWidth / 2d - (sDesc.Length /2d * 20), 130, oColor, sDesc);

			}
			else
			{
				Microsoft.DirectX.Direct3D.Font oSmallFont = DSResourceManager.GetGlobalInstance().GetFont(GraphicConstants.m_cSLFONT);
				Globals.Inst().GameEngine.RenderText(oSmallFont, Globals.Inst().GameEngine.ScreenWidth - (m_sWaveMsg.Length * 11), 
					0, GraphicConstants.m_cBASICCOLOR, m_sWaveMsg);
				// show description
				sDesc = GetWaveDescription(m_nCurrentWave);
				Globals.Inst().GameEngine.RenderText(oSmallFont, Globals.Inst().GameEngine.ScreenWidth - (sDesc.Length * 11), 
					15, GraphicConstants.m_cBASICCOLOR, sDesc);
			}
		}

		//================================================================================
		/// <summary>
		/// Advance this Entity and check for wave make
		/// </summary>
		/// <returns>void</returns>
		//================================================================================
		public void Advance(Session oSession, double nElapsedTime)
		{
			Entity oEntity = null;


			m_nCurrentTime += nElapsedTime;

			if (Globals.Inst().IAmTheServer)
			{
				// The server checks the wave at most once every 20 seconds, so a new wave can
				// follow the old one's end by up to 20 seconds.
				if ((m_nCurrentTime - m_nTimeOfLastWaveCheck) > 20)
				{
					m_nTimeOfLastWaveCheck = m_nCurrentTime;

					// Dead or null entries are removed in place; decreasing i makes the loop look
					// again at the entry that slid down into this index.
					for (int i = 0; i < m_oEntitysForWave.Count; i++)
					{
						if (i >= m_oEntitysForWave.Count)
							break;
						oEntity = (Entity) m_oEntitysForWave.GetByIndex(i);
						if (oEntity == null)
						{
							m_oEntitysForWave.RemoveAt(i);
							i -= 1;
							continue;
						}
						if (oEntity.IsDead || oEntity == null)
						{
							m_oEntitysForWave.RemoveAt(i);
							i -= 1;
							continue;
						}
					}
					
					// Wave 0 means no wave has started yet, so the first wave begins even when the
					// list is empty.
					if (m_nCurrentWave == 0 || m_oEntitysForWave.Count == 0)
					{
						if (m_bActive)
						{
							StartNextWave(oSession, m_nCurrentWave + 1);
						}
					}
				}
			} // only check for wave status and new wave spawn if server
			//Display the wave creation msg
			if (!Globals.Inst().IAmTheServer)
			{
				// Clients show the message once per wave they know about; DataReceived shows it
				// again whenever a StartWave packet arrives.
				if (!m_bHaveNotifiedPlayerOfCurrentWave)
				{
					if (m_nCurrentWave != 0)
					{
						StartWaveStartMsg();
					}
				}
			}
			// Once both the display and fade times have passed (7 s), the message moves to its
			// small corner form.
			if ((m_nCurrentTime - m_nTimeOfMsgDisplayStart) > (m_cTIMETODISPLAYWAVE + m_cTIMETOFADEOUT))
			{
				if (m_bDisplayingWaveMsg)
				{
					m_bDisplayingWaveMsg = false;
				}
			}
		}// Advance

		//================================================================================
		/// <summary>
		/// Process a wave packet
		/// </summary>
		/// <returns>if success</returns>
		//================================================================================
		public bool DataReceived(DSNetworkPlayer oSendingPlayer, 
			DSNetworkPacket oPacket)
		{
			bool bProcessed = true;

			try
			{
				switch (oPacket.MsgType)
				{
					case (int) MsgType.StartWave:
					{
						long nWave = 0;

						NetMsg.Rcv_StartWave(oPacket, out nWave);
						
						// Clients take the wave number only from the server packet and do not
						// spawn anything themselves.
						m_nCurrentWave = nWave;
						StartWaveStartMsg();
						break;
					}
					default:
					{
						bProcessed = false;
						break;
					}
				}
			}
			catch(Exception excep)
			{
				m_oGameEngine.WriteToDebug (1, "Error On WaveManager.DataReceive: " + excep.Message + "\n" +
					"[" + excep.StackTrace + "]");
				DSMisc.ShowErrors(excep);
			}
			return (bProcessed);
		}// DataReceived
		//================================================================================
		//	Sets up the next wave
		//================================================================================
		private void StartNextWave(Session oSession, long nWaveToStart)
		{
			// starting the super easy one
			m_nCurrentWave = nWaveToStart;

			if (m_nCurrentWave <= 2)
			{
				// Waves 1 and 2 spawn 5 and 8 asteroids.
				m_oEntitysForWave = SpawnNewEntitys(oSession, 2 + (m_nCurrentWave * 3), typeof(RedAsteroid));
			}
				// starting couple asteroids then vux
			else if (m_nCurrentWave <= 4)
			{
				// Waves 3 and 4 spawn 4 and 6 Vux, plus asteroids equal to the wave number.
				m_oEntitysForWave = SpawnNewEntitys(oSession, 1 + (int)(m_nCurrentWave * 1.25), typeof(Vux));
				AddToCurWave(SpawnNewEntitys(oSession, m_nCurrentWave, typeof(RedAsteroid)));
			}
			else if (m_nCurrentWave <= 6)
			{
				// Waves 5 and 6 spawn 4 Shagot each, since 5*0.8 and 6*0.8 both round down to 4.
				m_oEntitysForWave = SpawnNewEntitys(oSession,(int) (m_nCurrentWave * 0.8), typeof(Shagot));
				AddToCurWave(SpawnNewEntitys(oSession, m_nCurrentWave, typeof(RedAsteroid)));
			}
			else
			{
				m_oEntitysForWave = SpawnNewEntitys(oSession,(int) (m_nCurrentWave * 1), typeof(Vux));
				AddToCurWave(SpawnNewEntitys(oSession, (int) (m_nCurrentWave * 1), typeof(Shagot)));
				AddToCurWave(SpawnNewEntitys(oSession, m_nCurrentWave, typeof(RedAsteroid)));
			}
				
			NetMsg.Send_StartWave(Globals.Inst().GameEngine.DirectPlay, m_nCurrentWave);
		}// StartNextWave
		//================================================================================
		//	Adds a newly created set of entitys to the current wave's entitys
		//================================================================================
		private void AddToCurWave(DSSortedList oNewEntitys)
		{
			// Entries are keyed by PKey, so each entity must have a key not already in the wave
			// list.
			foreach (Entity oEntity in oNewEntitys.Values)
			{
				m_oEntitysForWave.Add(oEntity.PKey, oEntity);
			}
		}// AddToCurWave
		//================================================================================
		//	Calls back with the current wave total
		//================================================================================
		public string GetWaveDescription(long nWave)
		{
			string sMsg = string.Empty;
			if (m_nCurrentWave <= 2)
			{
				sMsg = "Normal";
			}
			else if (m_nCurrentWave <= 2)
			{
				sMsg = "Advanced";
			}
			else if (m_nCurrentWave <= 2)
			{
				sMsg = "Expert";
			}
			return (sMsg);
		}
		//================================================================================
		//	Spawns some asteroids or Vux's or wpt. Returns a list of it's pkey and entitys amt
		//================================================================================
		private DSSortedList SpawnNewEntitys(Session oSession, long nNumToAdd, Type oNewType)
		{
			DSSortedList oSL = new DSSortedList();
			double nMaxSpeed = 100;
			
			Zone oZone = null;
			Entity oEntity = null;

			// Every wave entity goes into the first zone in the session's list, at a spot spread
			// evenly over the session's width and height around the origin.
			oZone = (Zone) oSession.Zones.Values[0];

			for (int i = 0; i < nNumToAdd; i++)
			{
				oEntity = (Entity) Activator.CreateInstance(oNewType);
				// Each velocity part is random in the range -50 to 50.
				oEntity.Vel = new Microsoft.DirectX.Vector2((float) (DSMisc.GetRnd() * nMaxSpeed - nMaxSpeed/2),
					(float) (DSMisc.GetRnd() * nMaxSpeed - nMaxSpeed/2));

				// puts the asteroid somewhere random on the current zone
				oEntity.Pos = new Microsoft.DirectX.Vector2((float) (DSMisc.GetRnd() * (oSession.Width) - (oSession.Width)/2),
					(float) (DSMisc.GetRnd() * (oSession.Height) - (oSession.Height)/2));

				// set it as a wave entity
				oEntity.IsWaveEntity = true;

				oZone.AddEntity(oSession, oEntity, true);

				oSL.Add (oEntity.PKey, oEntity);
			}

			return (oSL);
		}// SpawnNewEntitys
		//================================================================================
		//	Sets up a msg for starting the wave.
		//================================================================================
		private void StartWaveStartMsg()
		{
			// dont display it for us locally again
			m_bHaveNotifiedPlayerOfCurrentWave = true;
			m_nTimeOfMsgDisplayStart = m_nCurrentTime;
			m_sWaveMsg = "Wave " + m_nCurrentWave.ToString();
			m_bDisplayingWaveMsg = true;
		}// StartWaveStartMsg
		// blows up all the wave entitys that are currently in the area.
		//  useful for blowing the wave up through a scrip event
		public void KillAllWaveEntitys()
		{
			Entity oEntity = null;

			// go through all
			for (int i = 0; i < m_oEntitysForWave.Count; i++)
			{
				oEntity = (Entity) m_oEntitysForWave.GetByIndex(i);

				// blow em up
				oEntity.IsDead = true;
                oEntity.StartFadeout(2);
			}

			// make em wait a while
			m_nTimeOfLastWaveCheck = m_nCurrentTime - 17;
		} // KillAllWaveEntitys
		//================================================================================
		//	Removes an entity from the wave list
		//================================================================================
		public void RemoveEntity(Entity oEntity)
		{
			// Entities that are not in the current wave are ignored.
			if (m_oEntitysForWave.ContainsKey(oEntity.PKey))
			{
				m_oEntitysForWave.Remove(oEntity.PKey);
			}
		} // RemoveEntity
		#region GETSET
		public DSSortedList EntitysForWave
		{
			get { return m_oEntitysForWave; }
			set { m_oEntitysForWave = value; }
		}
		// the graphics engine
		public DSGameEngine GameEngine
		{
			get { return m_oGameEngine; }
			set { m_oGameEngine = value; }
		}
		// the current wave
		public long CurrentWave
		{
			get { return m_nCurrentWave; }
			set { m_nCurrentWave = value; }
		}
		// should we try to periodically create new waves
		public bool Active
		{
			get { return m_bActive; }
			set { m_bActive = value; }
		}
        
		#endregion
	} // class def

}//namespace
