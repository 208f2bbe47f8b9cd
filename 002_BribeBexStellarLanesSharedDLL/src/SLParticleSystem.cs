using System;
using System.Drawing;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for SLParticleManager.
	/// </summary>
	public class StellarLanesParticleManager: DSParticleManager
	{
		private bool m_bVaryParticleLifeSpan = true;
		private string m_sZoneID = string.Empty;
		private Session m_oSession;

		public override void CreateNewParticle(DSParticle oParticle)
		{
			base.CreateNewParticle (oParticle);
			//Vary The particle life span by a percentage
			if (VaryParticleLifeSpan)
			{
				// Scales each particle's lifetime by a random factor from 0.8 to 1.2; for example
				// a lifetime of 2 s becomes between 1.6 and 2.4 s.
				oParticle.m_dLifeTimeOfParticle *= DSMisc.GetRnd(.8, 1.2);
			}
		}


		public override void Render(Device o3DDevice, Vector2 oViewUpperLeft) 
		{
			DSParticleManager.PointVertex[] oVertices = null;
			int iNumParticlesToRender = 0;
			int iIndex = 0;
			Vector2 oPos;
			Vector2 oVel;
			Vector3 oScreenPos;
			Texture oParticleTexture = null;
			Session oSess = null;

			RenderSettings oRenderSettingsUsed = null;
			try
			{
				// check if there is a specific zone to render the effect in and we are not in it
				//  then do nothing
				if (m_sZoneID != string.Empty && Globals.Inst().MyZone.ZoneID.ToString() != m_sZoneID)
				{
					return;
				}


				// Set initial device state
				o3DDevice.Transform.World = Matrix.Identity;
				o3DDevice.Transform.View =  Matrix.Identity;

				// Point sprites
				o3DDevice.Transform.Projection = Matrix.OrthoOffCenterLH(0, Globals.Inst().GameEngine.ScreenWidth, Globals.Inst().GameEngine.ScreenHeight, 0, 0, 1000);
				oSess = Globals.Inst().Session;
				oRenderSettingsUsed = oSess.LastRenderSettingsUsed;

				// An empty draw area means there is nowhere to place screen points, so nothing is
				// drawn and no device state after this is changed.
				if (oSess.AreaToDrawAt == Rectangle.Empty){			return;}

				if (ParticleTexture != null && ParticleTexture.Length > 0)
				{
					oParticleTexture = DSResourceManager.GetGlobalInstance().GetTexture(ParticleTexture);
				}
				else
				{
					oParticleTexture = DSResourceManager.GetGlobalInstance().GetTexture("System_Particle");
				}
				o3DDevice.SetTexture(0, oParticleTexture);

				o3DDevice.SetStreamSource (0, VertexBuffer, 0);
				o3DDevice.VertexFormat = PointVertex.Format;
				// Additive blending (One, One) lets overlapping particles brighten each other and
				// makes black add nothing, so fading to Color.Black makes a particle vanish.
				o3DDevice.RenderState.ZBufferWriteEnable = false;
				o3DDevice.RenderState.AlphaBlendEnable = true;
				o3DDevice.RenderState.SourceBlend = Blend.One;
				o3DDevice.RenderState.DestinationBlend = Blend.One;
				o3DDevice.RenderState.PointSpriteEnable = true;
				o3DDevice.RenderState.PointScaleEnable = false;
				// Point size follows the session zoom, so particles keep their size relative to
				// the world as the view zooms.
				o3DDevice.RenderState.PointSize = this.ParticleSize * (float) Globals.Inst().Session.CurrentZoom;
				o3DDevice.RenderState.PointSizeMin = 0.0f;
				o3DDevice.RenderState.PointScaleA = 0.0f;
				o3DDevice.RenderState.PointScaleB = 0.0f;
				o3DDevice.RenderState.PointScaleC = 1.0f;


				// Set the texture stage states for point sprite rendering
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorOperation, (int) TextureOperation.Modulate);
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorArgument1, (int) TextureArgument.TextureColor);
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorArgument2, (int) TextureArgument.Diffuse);
				o3DDevice.SetTextureStageState(0, TextureStageStates.AlphaOperation, (int) TextureOperation.SelectArg1);
				o3DDevice.SetTextureStageState(0, TextureStageStates.AlphaArgument1, (int) TextureArgument.TextureColor);
				// Disable texture stages
				o3DDevice.SetTextureStageState(1, TextureStageStates.ColorOperation, (int) Microsoft.DirectX.Direct3D.TextureOperation.Disable);
				o3DDevice.SetTextureStageState(1, TextureStageStates.AlphaOperation, (int) Microsoft.DirectX.Direct3D.TextureOperation.Disable);

				// Lock the buffer to draw the newly visible particles
				BaseParticle += Flush;
				// Advance to the next Flush-sized chunk of the vertex buffer; once the offset
				// reaches Discard it wraps to 0 so the buffer is reused from the start.
				if (BaseParticle >= Discard)
					BaseParticle = 0;
				// Locking at offset 0 uses Discard so the driver can hand back fresh memory, and
				// any later chunk uses NoOverwrite so vertices still being drawn from earlier
				// chunks are not touched.
				oVertices = (PointVertex[]) VertexBuffer.Lock(BaseParticle * DXHelp.GetTypeSize (typeof(DSParticleManager.PointVertex)), typeof(DSParticleManager.PointVertex), (BaseParticle != 0) ? LockFlags.NoOverwrite : LockFlags.Discard, Flush);

				foreach (DSParticle oParticle in ParticlesList)
				{
					//get the particle's world pos (convert back from world space)
					oPos = new Vector2(oParticle.m_vPosition.X, oParticle.m_vPosition.Y);
					//Convert to screen poition
					oPos = oSess.ConvertWorldPtToScreenPt(oRenderSettingsUsed, oPos);
					oScreenPos = new Vector3(oPos.X, oPos.Y, 0);

					oVel = oParticle.m_vVelocity;
					float fSpeedSq = oVel.LengthSq();

					// Fill in vertex data
					oVertices[iIndex].v = oScreenPos;
					oVertices[iIndex].color = GetParticleColor (oParticle);

					iIndex++;

					// Flush the buffer if we've reached the flush point
					if ((++iNumParticlesToRender) == Flush)
					{
						VertexBuffer.Unlock();
						o3DDevice.DrawPrimitives(PrimitiveType.PointList, BaseParticle, iNumParticlesToRender);

						BaseParticle += Flush;
						if (BaseParticle >= Discard)
							BaseParticle = 0;
						oVertices = (PointVertex[]) VertexBuffer.Lock(BaseParticle * DXHelp.GetTypeSize (typeof(DSParticleManager.PointVertex)), typeof(DSParticleManager.PointVertex), (BaseParticle != 0) ? LockFlags.NoOverwrite : LockFlags.Discard, Flush);
						iIndex = 0;
						iNumParticlesToRender = 0;
					} // if flush
				} // foreach particle

				// The buffer must be unlocked before DrawPrimitives; this unlock also covers the
				// chunk locked after the last flush, even when it holds no particles.
				VertexBuffer.Unlock ();

				// When the particle count is an exact multiple of Flush, the last chunk is empty
				// and nothing more is drawn.
				if (iNumParticlesToRender > 0) // not empty
				{
					o3DDevice.DrawPrimitives (PrimitiveType.PointList, BaseParticle, iNumParticlesToRender);
				}
				// Restore state
				o3DDevice.RenderState.PointSpriteEnable = false;
				o3DDevice.RenderState.PointScaleEnable = false;

			} // try
			catch(Exception excep)
			{
				throw new Exception ("IxtaLia.ParticleManager.Render Failed.", excep);
			}
		} // Render
		#region GETSET
		public bool VaryParticleLifeSpan
		{
			get { return m_bVaryParticleLifeSpan; }
			set { m_bVaryParticleLifeSpan = value; }
		}
		public string ZoneID
		{
			get {return m_sZoneID;}
			set {m_sZoneID = value;}
		}
		public Session Session
		{
			get {return m_oSession;}
			set {m_oSession = value;}
		}
		#endregion
	}
	//Spawning a stellar lanes particle manager entity that is stuck to a ships engine (to represent a thrust)
	// or for say a missile launcher
	public class SLEntityEffect: StellarLanesParticleManager
	{
		private bool m_bCircleThrustLine=false;
		private Entity m_oEntityToCenterOn = null;
		
		public SLEntityEffect():base()
		{
		}

		public override void Advance(double dElapsedTime) 
		{
			// if we are supposed to center on an entity then do so
			if (m_oEntityToCenterOn != null)
			{
				EmitterPosition = m_oEntityToCenterOn.Pos;
				EmittersVelocity = m_oEntityToCenterOn.Vel;
			}

			base.Advance(dElapsedTime);
		}
		// starts a missile thrust graphic which originates at the point of vPos,
		//  the direction is back opposite the direction of vDir, and the client who does this 
		//	can set it out in a zoneid if they wish
		public static SLEntityEffect StartMissileThrust(Vector2 vPos, Vector2 vDir, string sZoneID)
		{
			SLEntityEffect oTB = null;

			oTB = new SLEntityEffect();
			oTB.Colors = new Color[]{Color.White, 
										Color.Red,
										Color.LightGray, 
										Color.LightGray, 
										Color.Black};
			// Each entry sits at the same index as its entry in Colors; the two arrays must have
			// the same length.
			oTB.PercTimeInColor =new double[]{.01, .02, .1 , .7, 1};
			oTB.EmitVelocity = 100;
			oTB.NumParticlesToEmit = 200;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = vDir;
			// The emitter velocity is the reverse of vDir, so particles drift backward from the
			// direction of travel.
			oTB.EmittersVelocity = vDir * -1f;
			// set off a soft uncircular cone in the direction of the emitter
			oTB.EmitterRangeInRad = (Math.PI/2) / 2;

			oTB.ParticleLifeTimeInSeconds = 2;
			oTB.ParticleSize = 8;

			// should the thrust be half a circle sorta rounded -- point of a pt.
			oTB.CircleThrustLine = false;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartMissileThrust
		// starts a enemy ship and players (ship/planets) 
		//  thrust graphic which originates at the point of vPos,
		//  the direction is back opposite the direction of vDir, and the client who does this 
		//	can set it out in a zoneid if they wish
		public static SLEntityEffect StartShipThrusterThrust(Vector2 vPos, Vector2 vDir, string sZoneID)
		{
			SLEntityEffect oTB = null;

			oTB = new SLEntityEffect();
			oTB.Colors = new Color[]{Color.White, 
										Color.Red,
										Color.LightGray, 
										Color.LightGray, 
										Color.Black};
			oTB.PercTimeInColor =new double[]{.01, .02, .1 , .7, 1};
			oTB.EmitVelocity = 50;
			oTB.NumParticlesToEmit = 100;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = vDir;
			oTB.EmittersVelocity = vDir * -1f;
			// set off a soft uncircular cone in the direction of the emitter
			oTB.EmitterRangeInRad = Math.PI/3;

			oTB.ParticleLifeTimeInSeconds = 5;
			oTB.ParticleSize = 35;

			// should the thrust be half a circle sorta rounded -- point of a pt.
			oTB.CircleThrustLine = false;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartShipThrusterThrust

		// starts a enemy ship and players (ship/planets) 
		//  thrust graphic which originates at the point of vPos,
		//  the direction is back opposite the direction of vDir, and the client who does this 
		//	can set it out in a zoneid if they wish
		public static SLEntityEffect StartClassicShipThrusterThrust(Vector2 vPos, Vector2 vDir, string sZoneID)
		{
			SLEntityEffect oTB = null;

			oTB = new SLEntityEffect();
			oTB.Colors = new Color[]{
				Color.Red,
				Color.Yellow,
				Color.Black};
			oTB.PercTimeInColor =new double[]{.5, .5 , 1};
			oTB.EmitVelocity = 0.1F;
			oTB.NumParticlesToEmit = 8;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = vDir;
			oTB.EmittersVelocity = vDir * -1f;
			// set off in an uncircular cone in the direction of the emitter
			oTB.EmitterRangeInRad = Math.PI/3;

			oTB.ParticleSize = 25;

			// should the thrust be half a circle sorta rounded -- point of a pt.
			oTB.CircleThrustLine = false;

			oTB.ParticleTexture = "Classic_Thruster_Trail_Particle";

			oTB.ParticleLifeTimeInSeconds = 1.1f;
			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartClassicShipThrusterThrust

		// starts a enemy ship and players (ship/planets) 
		//  thrust graphic which originates at the point of vPos,
		//  the direction is back opposite the direction of vDir, and the client who does this 
		//	can set it out in a zoneid if they wish
		public static SLEntityEffect StartAIThrusterThrust(Vector2 vPos, Vector2 vDir, string sZoneID)
		{
			SLEntityEffect oTB = null;

			oTB = new SLEntityEffect();
			oTB.Colors = new Color[]{Color.White, 
										Color.Red,
										Color.LightGray, 
										Color.LightGray, 
										Color.Black};
			oTB.PercTimeInColor =new double[]{.01, .02, .1 , .7, 1};
			oTB.NumParticlesToEmit = 100;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = vDir;
			oTB.EmittersVelocity = vDir * -1f;
			// set off a soft uncircular cone in the direction of the emitter
			oTB.EmitterRangeInRad = Math.PI/3;

			oTB.ParticleLifeTimeInSeconds = 1;
			oTB.ParticleSize = 15;
			oTB.EmitVelocity = 8;

			// should the thrust be half a circle sorta rounded -- point of a pt.
			oTB.CircleThrustLine = false;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartAIThrusterThrust
		// starts off a level up burst centered on the entity
		public static SLEntityEffect StartLevelupEffect(Entity oEntity)
		{
			SLEntityEffect oTB = null;

			oTB = new SLEntityEffect();
			oTB.Colors = new Color[]{
										Color.White, 
										Color.Yellow, 
										Color.Orange, 
										Color.Black};
			oTB.PercTimeInColor =new double[]{.1, .2 , .2, .5};

			oTB.NumParticlesToEmit = 400;

			oTB.EmitterPosition = oEntity.Pos;
			oTB.EmitterDirection = new Vector2(0,0);
			oTB.EmittersVelocity = oEntity.Vel;
			// set off in a plane in a circular cone in all directions around the emitter
			oTB.EmitterRangeInRad = 2 * Math.PI;

			// how long do the particles last
			oTB.ParticleLifeTimeInSeconds = .5;
			// how big are the particles
			oTB.ParticleSize = 60;
			// at what speed over what range the new emitter is created within
			oTB.EmitVelocity = 400;
			
			// should the thrust be half a circle sorta rounded -- point of a pt.
			oTB.CircleThrustLine = false;

			// how long does the particle manager last (and continue to emit)
			oTB.ParticleManagerLifeTimeInSeconds = .5;

			// don't vary the lifetime of the particles underneath the particle manager
			//  (.8 - 1.2 x)
			oTB.VaryParticleLifeSpan = false;


			// The burst appears only in the entity's zone, as given by its location at the time of
			// the call.
			oTB.ZoneID = oEntity.Location.ZoneID.ToString();

			// lets fade out and stay centered on this 
			oTB.EntityToCenterOn = oEntity;

			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartLevelupEffect
		#region GETSET
		// if this is true, then the emitter that is created is a half circle
		//  that is rounded instead of the normal pie slice that is cut out of a 
		//  full circular bd
		public bool CircleThrustLine
		{
			get {return m_bCircleThrustLine;}
			set {m_bCircleThrustLine = value;}
		}
		public Entity EntityToCenterOn
		{
			get {return m_oEntityToCenterOn;}
			set {m_oEntityToCenterOn = value;}
		}

		#endregion	
	} // SLEntityEffect
	// Spawns a localized and user friendly particle effect which
	//  originates in a set spot and does not move for spawning a portal
	// 
	public class SLPortalEffect: StellarLanesParticleManager
	{
		private Entity m_oEntityToCenterOn =  null;

		public SLPortalEffect():base()
		{
		}
		//================================================================================
		/// <summary>
		/// Advance this particle system according to dElapsedTime.
		/// </summary>
		/// <returns>void</returns>
		//================================================================================
		public override void Advance(double dElapsedTime) 
		{
			// if we are supposed to center on an entity then do so
			if (m_oEntityToCenterOn != null)
			{
				EmitterPosition = m_oEntityToCenterOn.Pos;
				EmittersVelocity = m_oEntityToCenterOn.Vel;
			}

			base.Advance(dElapsedTime);
		}// Advance
		//================================================================================
		/// <summary>
		/// Starts an localized particle effect at a specific world area and does not move
		///  this is for spawing a portal animation due to zone change.
		///  the client sets it out in a zoneid that they specify and this spawn can call
		///  for transparent or "active" animation depending on the status of the portal
		///  (open or closed)
		/// </summary>
		/// <returns>SLPortalEffect</returns>
		//================================================================================
		public static SLPortalEffect StartPortalEffect(Session oSession, Vector2 vPos, string sZoneID, bool bActiveColors)
		{
			SLPortalEffect oTB = null;

			oTB = new SLPortalEffect();
			oTB.Session = oSession;

			// Only the colors differ between the active and inactive portal; every other setting
			// is the same.
			if (bActiveColors)
			{
				oTB.Colors = new Color[]{
											Color.DarkBlue, 
											Color.Yellow, 
											Color.Purple, 
											Color.Black};
			}
			else
			{
				oTB.Colors = new Color[]{
											Color.Red, 
											Color.White, 
											Color.Maroon, 
											Color.Black};
			}
			oTB.PercTimeInColor =new double[]{.1, .2 , .2, .5};

			oTB.NumParticlesToEmit = 400;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = new Vector2(0,0);
			// set off in a plane in a circular cone in all directions around the emitter
			oTB.EmitterRangeInRad = 2 * Math.PI;

			// how long do the particles last
			oTB.ParticleLifeTimeInSeconds = 2;
			// how big are the particles
			oTB.ParticleSize = 80;
			// at what speed over what range the new emitter is created within
			oTB.EmitVelocity = 200;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartPortalEffect
		//================================================================================
		/// <summary>
		/// Starts an localized particle effect at a specific world area to show at the dest
		///  point of a portal, it does not move.
		///  Used for spawing an inbound transit event
		///  the client sets it out in a zoneid that they specify and the spawn vel is of the xmitter
		/// </summary>
		/// <returns>SLPortalEffect</returns>
		//================================================================================
		public static SLPortalEffect StartPortalDestTransmitEffect(Session oSession, Vector2 vPos, Vector2 vVel, string sZoneID)
		{
			SLPortalEffect oTB = null;

			oTB = new SLPortalEffect();
			oTB.Session = oSession;

			
			oTB.Colors = new Color[]{Color.Black, 
										Color.White, 
										Color.Purple, 
										Color.Black};
			
			oTB.PercTimeInColor =new double[]{.1, .2 , .8, 1};

			oTB.NumParticlesToEmit = 200;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = vVel;
			// set off in a cone in the direction of the transmitter's velocity
			oTB.EmitterRangeInRad = (Math.PI/2) / 2;

			// how long do the particles last
			oTB.ParticleLifeTimeInSeconds = 2;
			// how big are the particles
			oTB.ParticleSize = 50;
			// at what speed over what range the new emitter is created within
			oTB.EmitVelocity = vVel.Length()/3;

			// how long does the particle manager last (and continue to emit)
			oTB.ParticleManagerLifeTimeInSeconds = 1 ;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartPortalDestTransmitEffect

	} // SLPortalEffect
	//================================================================================
	/// <summary>
	/// Spawns a localized and user friendly particle effect which
	///  originates in a set spot and does not move for spawning a portal, however the 
	///  effect is at fairly close proximity and has some SCREW
	///  up action to it so that the portal just sucks people in. not for dest transmit
	/// </summary>
	//================================================================================
	public class SLPortalEffectSourceTransmit: SLPortalEffect
	{
		// effect time
		private const double m_cEFFECTTIME = .9d;
		private const double m_cNUMPARTICLES_BASE = 50;
		// by end should be multiplier for over efffect time
		private const double m_cNUMPARTICLES_ATEND= 500;

		private double m_nRadius = 0;
		/// <summary>
		/// The ring radius grows 800 world units per second; after the 0.9 s lifetime it has
		/// reached about 720.
		/// </summary>
		private double m_nRadiusGrowth = 800;

		public SLPortalEffectSourceTransmit():base()
		{
		}
		//================================================================================
		/// <summary>
		/// Advance this particle system according to dElapsedTime.
		/// </summary>
		/// <returns>void</returns>
		//================================================================================
		public override void Advance(double dElapsedTime) 
		{
			base.Advance (dElapsedTime);
			m_nRadius += dElapsedTime * m_nRadiusGrowth;
			
			// speed up
			NumParticlesToEmit = m_cNUMPARTICLES_BASE + m_cNUMPARTICLES_ATEND * (1 - (CurrentTime / m_cEFFECTTIME));
		}// Advance
		public override void CreateNewParticle(DSParticle oParticle) 
		{
			double nRandAngle = 0;

			base.CreateNewParticle (oParticle); 

			// set up particle in a circle around the center of the eff
			nRandAngle = DSMisc.GetRnd(0, Math.PI *2);
			// Places the new particle on the ring at a random angle, replacing the position the
			// base class chose.
			oParticle.m_vPosition = new Vector2(EmitterPosition.X + (float)(Math.Cos(nRandAngle) * m_nRadius), 
				EmitterPosition.Y + (float)(Math.Sin(nRandAngle) * m_nRadius));
			// Particles move outward at 0.7 of the ring's growth rate (560 units/s), so the ring
			// slowly passes them.
			oParticle.m_vVelocity = new Vector2((float)(Math.Cos(nRandAngle) * m_nRadiusGrowth * .7), 
				(float)(Math.Sin(nRandAngle) * m_nRadiusGrowth * .7));

		} // CreateNewParticle
		//================================================================================
		/// <summary>
		/// Starts an localized particle effect at a specific world area and does not move,
		///  this is for spawing a portal animation due to zone change. The effect stops after
		///  some time
		///  the client sets it out in a zoneid that they specify
		/// </summary>
		/// <returns>SLPortalEffectSourceTransmit</returns>
		//================================================================================
		public static SLPortalEffectSourceTransmit StartPortalSourceTransmitEffect(Session oSession, Vector2 vPos, string sZoneID)
		{
			SLPortalEffectSourceTransmit oTB = null;

			oTB = new SLPortalEffectSourceTransmit();
			oTB.Session = oSession;

			
			oTB.Colors = new Color[]{Color.Purple, 
										Color.White, 
										Color.Yellow, 
										Color.Black};
			
			oTB.PercTimeInColor =new double[]{.2, .4 , .7, 1};

			oTB.NumParticlesToEmit = m_cNUMPARTICLES_BASE;

			oTB.EmitterPosition = vPos;
			oTB.EmitterDirection = new Vector2(0,0);
			// set off in a plane in a circular cone in all directions around the emitter
			oTB.EmitterRangeInRad = 2 * Math.PI;

			// how long do the particles last
			oTB.ParticleLifeTimeInSeconds = 2;
			// how big are the particles
			oTB.ParticleSize = 120;
			
			// how long does the particle manager last (and continue to emit)
			oTB.ParticleManagerLifeTimeInSeconds = m_cEFFECTTIME ;

			oTB.ZoneID = sZoneID;
			Globals.Inst().GameEngine.ParticleSystem.CreateParticleSystem(oTB);

			return oTB;
		}// StartPortalSourceTransmitEffect
	} // SLPortalEffectSourceTransmit
}//namespace
