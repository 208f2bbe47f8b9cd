using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia {
	/// <summary>
	/// Owns a pool of particles, moves them with an emitter and gravity, and draws them as additive
	/// point sprites. Advance must be given a ParticleSystem first, because it reads its
	/// AverageAdvanceTime before doing anything else.
	/// </summary>
	public class DSParticleManager  {

		#region DSParticleManager Variables...
		private double m_dParticleLifeTimeInSeconds = 0.0; //How long each particle should live in seconds
		private double m_dCurrentTime = 0.0;   //Current time of the system
		private double m_dParticleManagerLifeTimeInSeconds = 0.0; //How long the ParticleManager lives in seconds
		private double m_dParticleManagerTimeAlive = 0.0; //How long the ParticleManager has been active
		private bool m_bRunDown = false;  //Bool that detemines when to stop the generation of particles in the particle system
		/// <summary>
		/// Advance sets RunDown at the end of its first sub-step when this is true, so only that
		/// one step emits particles.
		/// </summary>
		private bool m_bOneShot = false; //Bool that determines if the emitter will just shoot out one blast of particles, it overrides the m_bRunDown bool 
		private float m_fEmitVel = 1.0f; //How fast the emitted particles should start out at in pix/second
		private double m_nNumParticlesToEmit = 10.0; //How many particles to emit per second
		/// <summary>
		/// This is the fractional remainder carried between steps. Without it, a rate below one
		/// particle per step would never emit.
		/// </summary>
		private double m_nNumPartialParticlesEmmitedLastClick = 0.0; //How many particles the system wanted to get out last click but couldn't because it couldn't support a partial particle
		private long m_nMaxNumParticlesToEmit = 0;	//How many particles the emitter is supposed to emit, 0 is unlimited and the default
		private long m_nNumParticlesEmmited = 0; //How many particles we've emmited so far
		/// <summary>
		/// This is a vertex index into the ring buffer, not a particle index. It starts at
		/// m_nDiscard, so the first Render wraps it to 0 and locks with Discard.
		/// </summary>
		private int m_nBaseParticle = 0;
		private int m_nFlush;
		private int m_nDiscard;
		private int m_nNumParticles = 0; //How many particles there are in the particle list currently
		private Microsoft.DirectX.Direct3D.VertexBuffer m_oVertexBuffer; //A dx vertex buffer
		private Vector2 m_vGravity = new Vector2(0.0f, 0.0f); //Velocity gravity pulling all particles in pix/tick
		private Vector2 m_vEmitterPosition = new Vector2(0.0f, 0.0f); //Position of the emitter in screen coordinates
		private Vector2 m_vEmitterDirection = new Vector2(0.0f, 0.0f); //Direction that the particles should be emitted
		private Vector2 m_vEmittersVelocity = new Vector2(0.0f, 0.0f); //How fast is the emitter moving
		/// <summary>
		/// A random offset in [-range/2, +range/2] is added to the emitter direction. The default
		/// of PI gives a half-circle fan.
		/// </summary>
		private double m_nEmitterRangeInRad = Math.PI; //How far from the m_vEmitterDirection vector the emitted particles should fall, starting at the center and extending in both directions by the value/2
		private bool m_bDebugMode = false;	//Determines if the particle manager is in debug mode, which means it is spitting out vert data about particles
		private DSParticleSystem m_oParticleSystem = null; //DSParticleSystems can be associated with this class to handle particle logic and many DSParticleManagers can make use of it to save on resource useage
		
		private string m_sGUID = ""; //GUID to use when saving/loading particle managers
		private float m_fParticleSize = 0.8f; //How large each particle should be in pixels
		private bool m_bEmitParticles = true; //If the system is emitting particles or not
		private int m_nParticlesLimit = 2048; //How many particles to max out at in memory
		
		private System.Collections.ArrayList m_oParticlesList = new System.Collections.ArrayList(); //List of active particles
		private System.Collections.ArrayList freeParticles = new System.Collections.ArrayList(); //Unused particles that have been created
		/// <summary>
		/// With m_naPercTimeInColor this must have at least the same length, because
		/// GetParticleColor indexes both with the same cluster.
		/// </summary>
		private System.Drawing.Color[] m_oaColors; //The colors that this particle should go through (n/1), So two element colors array goes from White to Black in the time interval of the particle (linear interpolation)
		private double[] m_naPercTimeInColor; //Time intervals, after the color(n/1) should start fading to color(n+1/1), starting at 0, goes all the way up to 1, WHICH IS LAST INT, WHICH IS 1.0!

		/// <summary>
		/// The emission cone uses DSMisc.GetRnd rather than this generator.
		/// </summary>
		private System.Random rand = new Random(); //Program wide random number generator with time seed
		private string m_sDebugPath = ""; //Path to the .out file that the debug info should be stored in
		private string m_sParticleTexture = "";
		#endregion

		#region Constructors...
		public DSParticleManager() {
			System.Drawing.Color[] oaColors = {System.Drawing.Color.White, System.Drawing.Color.Black};
			double[] naPercTimeInColor = {.5, .5};
			// With the default {.5, .5} the colour jumps from White straight to Black at half the
			// lifetime, with no fade in between.
			this.Constructor(null, oaColors, naPercTimeInColor, 1, 10, new Vector2(0, 0), new Vector2(1, 0));
		}

		public DSParticleManager(Microsoft.DirectX.Direct3D.Device oDevice) {
			System.Drawing.Color[] oaColors = {System.Drawing.Color.White, System.Drawing.Color.Black};
			double[] naPercTimeInColor = {.5, .5};
			this.Constructor(oDevice, oaColors, naPercTimeInColor, 1, 10, new Vector2(0, 0), new Vector2(1, 0));
		}

		public DSParticleManager(Microsoft.DirectX.Direct3D.Device oDevice, System.Drawing.Color[] oaColors, double[] naPercTimeInColor, float fEmitVel, double nNumParticlesToEmit, Vector2 vEmitterPosition, Vector2 vEmitterDirection) {
			this.Constructor(oDevice, oaColors, naPercTimeInColor, fEmitVel, nNumParticlesToEmit, vEmitterPosition, vEmitterDirection);
		} //End DSParticleManager

		/// <summary>
		/// The colour and time arrays are kept by reference, not copied. Only the direction is
		/// normalised here; the EmitterDirection setter stores its value as given.
		/// </summary>
		private void Constructor(Microsoft.DirectX.Direct3D.Device oDevice, System.Drawing.Color[] oaColors, double[] naPercTimeInColor, float fEmitVel, double nNumParticlesToEmit, Vector2 vEmitterPosition, Vector2 vEmitterDirection) {
 			// Set the default flush and discard values in the points vert buffer
			m_nFlush = 512;
			// 512 vertices per batch in a 2048-vertex buffer gives four batches before the buffer
			// is discarded and refilled from the start.
			m_nDiscard = 2048;
			m_nBaseParticle = m_nDiscard;

			//Allocate the particle buffer
			m_nNumParticles = 0; //Set the particle buffer to empty
			m_sGUID = DSMisc.GetGUID("ParticleManager"); //Initialize the GUID

			//Set the class variables
			m_oaColors = oaColors;
			m_naPercTimeInColor = naPercTimeInColor;
			m_fEmitVel = fEmitVel;
			m_nNumParticlesToEmit = nNumParticlesToEmit;
			m_vEmitterPosition = vEmitterPosition;
			m_vEmitterDirection = vEmitterDirection;
			m_vEmitterDirection.Normalize();

			// A device is optional. Without one, RestoreDeviceObjects must be called before
			// Render, or Render has no vertex buffer.
			if (oDevice != null)
				this.RestoreDeviceObjects(oDevice);
		} //End Constructor
		#endregion

		public virtual void RestoreDeviceObjects(Microsoft.DirectX.Direct3D.Device oDevice) {
			//Creates the vertex buffer necessary for the device
			try {
				oDevice.RenderState.SourceBlend = Blend.One;
				oDevice.RenderState.DestinationBlend = Blend.One;
				// The buffer lives in Pool.Default, so it has to be recreated through this method
				// after a device reset.
				m_oVertexBuffer = new VertexBuffer(typeof(PointVertex), m_nDiscard, oDevice, Microsoft.DirectX.Direct3D.Usage.Dynamic | Microsoft.DirectX.Direct3D.Usage.Points | Microsoft.DirectX.Direct3D.Usage.WriteOnly, PointVertex.Format, Pool.Default);
			}
			catch (Exception err) {
				throw new Exception("IxtaLia.ParticleManager.RestoreDeviceObjects Failed.", err);
			}
		} //End RestoreDeviceObjects

		/// <summary>
		/// Steps the emitter, the particles and emission forward by dElapsedTime seconds, splitting
		/// the time into sub-steps when it is large.
		/// </summary>
		public virtual void Advance(double dElapsedTime) {
			DSParticle oParticle = null;
			double fNumTimesPerTickToEmit = 0.0;
			double fIncreaseBy = 0.0;
			double fTotTimeElapsed = 0.0;
			int nNumParticlesToEmitPerTick = 0;
			bool bParticleSystemNeedsInterpolatedAdvanceTime = false;
			double nAvgAdvanceTime = 0.0;
			double nAdvanceTimeStep = 0.0;
			double nTmpElapsedTime = dElapsedTime;
		
			try {
				nAvgAdvanceTime = (double)m_oParticleSystem.AverageAdvanceTime;
				// Sub-stepping starts once the elapsed time reaches ten times the average step.
				// For example, 1.0 s against 0.05 s gives 20 steps of 0.05 s.
				bParticleSystemNeedsInterpolatedAdvanceTime = (((nTmpElapsedTime / nAvgAdvanceTime) >= 10)); //Greater then 10
				while (nTmpElapsedTime > 0.0) {
					//Move this iteration forward in time...
					if (bParticleSystemNeedsInterpolatedAdvanceTime) {
						//Time is moving faster then our logic should allow for, we need to bump time forward in small increments to keep us sane
						nAdvanceTimeStep = DSMisc.Min(nAvgAdvanceTime, nTmpElapsedTime);
						nTmpElapsedTime -= DSMisc.Min(nAvgAdvanceTime, nTmpElapsedTime);
					} //End if
					else {
						//We can take the huge step as its no worse then many small steps
						nAdvanceTimeStep = nTmpElapsedTime;
						nTmpElapsedTime = 0.0;
					} //End else	  
				  
					//Move the particle system forward in time...
					if (m_dParticleManagerLifeTimeInSeconds > 0.0) {
						//How long the entire ParticleManager should be alive, this is just a time limit on the life of the ParticleManager (InSeconds), its not the life of the individual Particles
						m_dParticleManagerTimeAlive += nAdvanceTimeStep; //Update the ParticleManager's time alive
						if (m_dParticleManagerLifeTimeInSeconds <= m_dParticleManagerTimeAlive) {
							//Time to die! Stop pumping out particles...
							this.RunDown = true;
						} //End if
					} //End if

					//Update the emitter position based on it's velocity...
					this.EmitterPosition = new Vector2((float)(this.EmitterPosition.X + this.EmittersVelocity.X*nAdvanceTimeStep), (float)(this.EmitterPosition.Y + this.EmittersVelocity.Y*nAdvanceTimeStep));

					//Run the internal particle timer forward...
					m_dCurrentTime += nAdvanceTimeStep;

					//Loop through the current particle list and advance each particle forward
					for (int i = m_oParticlesList.Count-1; i >= 0; i--) {
						oParticle = (DSParticle)m_oParticlesList[i]; //Get the particle
						this.AdvanceParticle(nAdvanceTimeStep, oParticle); //Advance the particle forward in time

						//Check to see if it should be dead
						if (((m_dCurrentTime-oParticle.m_dCreationTime) > oParticle.m_dLifeTimeOfParticle) && m_dParticleLifeTimeInSeconds > 0) {
							//This particle has expired...
							this.KillParticle(oParticle);

							//Move the dead particle to the pool...
							freeParticles.Add(oParticle);
							m_oParticlesList.RemoveAt(i);
							m_nNumParticles--;
						} //End if
						else
							m_oParticlesList[i] = oParticle; //Just update the old object to its new position
					} //End for

					//Figure out how many particles to create...
					fTotTimeElapsed = ((double)this.m_nNumParticlesToEmit) * nAdvanceTimeStep + this.m_nNumPartialParticlesEmmitedLastClick; //This calculates the partial particles...
					this.m_nNumPartialParticlesEmmitedLastClick = fTotTimeElapsed - Math.Floor(fTotTimeElapsed); //This calculates the partial particles...
					// This is a target total count, not a count of new particles. For example,
					// with 5 alive, a rate of 10 and a 0.25 s step with no carry, the target is 5
					// + floor(2.5) = 7 and 0.5 is carried.
					nNumParticlesToEmitPerTick = (int)m_nNumParticles + (int)Math.Floor(fTotTimeElapsed); //m_nNumParticles is also how many we want to end up with

					//Move the emitter particles forward in time...
					if (!m_bRunDown && m_bEmitParticles && nNumParticlesToEmitPerTick > 0) {
						// This is the time gap between births, used to spread new particles along
						// the emitter's path within the step.
						fNumTimesPerTickToEmit = nAdvanceTimeStep / (float)nNumParticlesToEmitPerTick;
						fIncreaseBy = 0.0;

						// Particles stop being created at whichever comes first: the in-memory
						// limit, the target count, or the lifetime emission cap, where 0 means no
						// cap.
						while (m_nNumParticles < m_nParticlesLimit &&
							   m_nNumParticles < (int)nNumParticlesToEmitPerTick &&
							   (m_nNumParticlesEmmited <= m_nMaxNumParticlesToEmit || m_nMaxNumParticlesToEmit == 0)) {
							//Only add some particles...
							m_nNumParticlesEmmited++; //Update our particle count
							// Once the counter passes the cap, the particle being created still
							// goes out, and RunDown stops emission on later steps.
							if (m_nNumParticlesEmmited > m_nMaxNumParticlesToEmit && m_nMaxNumParticlesToEmit > 0) {
								//Time to die! Stop pumping out particles...
								this.RunDown = true;
							} //End if

							//Create a particle, they have an initial size of 0 which causes them to not be visible
							if (freeParticles.Count > 0) {
								//Resuse a particle...
								oParticle = (DSParticle)freeParticles[0];
								// Pooled particles are reused first. Every field is overwritten
								// below, so nothing carries over from the particle's earlier life.
								freeParticles.RemoveAt(0);
							} //End if
							else {
								//We need more particles...
								oParticle = new DSParticle();
							} //End else

							//Takes a particle, creates a new particle leaving this as the old state...
							oParticle.m_vPosition = new Vector2((float)(m_vEmitterPosition.X + m_vEmittersVelocity.X*fIncreaseBy), (float)(m_vEmitterPosition.Y + m_vEmittersVelocity.Y*fIncreaseBy)); //RunningPosition set...
					
							oParticle.m_dCreationTime = m_dCurrentTime;
							oParticle.m_dLifeTimeOfParticle = this.ParticleLifeTimeInSeconds;

							//Setup a random velocity within a cone originating from the emitter site...
							double fRotationAngle = (DSMisc.GetRnd()*m_nEmitterRangeInRad - m_nEmitterRangeInRad/2.0);
							double fBaseAngle = DSMath.CalculateRadAngle(0, 0, m_vEmitterDirection.X, m_vEmitterDirection.Y);
							// The emitter's own velocity is added, so particles inherit its
							// motion.
							oParticle.m_vVelocity = new Vector2((float)(Math.Cos(fBaseAngle + fRotationAngle)*m_fEmitVel + m_vEmittersVelocity.X), (float)(Math.Sin(fBaseAngle + fRotationAngle)*m_fEmitVel + m_vEmittersVelocity.Y));
							
							this.CreateNewParticle(oParticle);
					
							m_oParticlesList.Add(oParticle); //Add a new particle to the CLR ArrayList
							m_nNumParticles++; //Update our particle count that we can easily check
					
							// A particle born later in the step is advanced less, by the step
							// minus its birth offset, so a batch does not leave as a single clump.
							this.AdvanceParticle(nAdvanceTimeStep - fIncreaseBy, oParticle); //Advance the particle forward in time
							fIncreaseBy += fNumTimesPerTickToEmit;
						} //End while
					} //End if
				  
					if (this.OneShot)
						this.RunDown = true;

    			} //End while
			} //End Try
			catch (Exception err) {
				throw new Exception("IxtaLia.ParticleManager.Advance Failed.", err);
			} //End Catch
		} //End Advance

		//Runtime...
		public virtual void AdvanceParticle(double dElapsedTime, DSParticle oParticle) {
			try {
				//Moves the particle forward by the change in time and takes into account the gravity vector
				//Location update...
				oParticle.m_vPosition += oParticle.m_vVelocity * (float)dElapsedTime;

				//Gravity adjustments...
				oParticle.m_vVelocity += m_vGravity * (float)dElapsedTime;
			} //End Try
			catch (Exception err) {
				throw new Exception("IxtaLia.ParticleManager.AdvanceParticle Failed.", err);
			} //End Catch
		} //End AdvanceParticle

		/// <summary>
		/// Returns the ARGB colour for a particle's age, interpolated between the colour stops.
		/// </summary>
		public virtual int GetParticleColor(DSParticle oParticle) {
			System.Drawing.Color oColorToReturn = System.Drawing.Color.Empty;
			// The 60 s lifetime is the fallback when a particle has no lifetime of its own, so
			// immortal particles still move through the colours.
			float fRawCurrentLifeTime = 60, fTotalElapsed = 0, fPercTimeElapsed = 0, fWeightedPrevColor = 0;
			int nCurrentCluster = m_naPercTimeInColor.Length - 1;

			//Use the static life time if possible...
			if (oParticle.m_dLifeTimeOfParticle > 0)
				fRawCurrentLifeTime = (float)oParticle.m_dLifeTimeOfParticle;

			//Figure out how far into its lifetime the particle is...
			fTotalElapsed = (float)(m_dCurrentTime - oParticle.m_dCreationTime);
			fPercTimeElapsed = fTotalElapsed / fRawCurrentLifeTime;

			//Figure out what color to set it as...
			for (int i = 0; i < m_naPercTimeInColor.Length; i++) {
				// Finds the first stop at or beyond the elapsed fraction. If none matches, the
				// cluster stays at the last stop.
				if (m_naPercTimeInColor[i] >= fPercTimeElapsed) {
					nCurrentCluster = i;
					break;
				} //End if
			} //End for
			
			//then interpolate between the colors by the % of lifetime done
			if (nCurrentCluster == 0) { //We're in the first time interval of the particles life...
				fWeightedPrevColor = 0;
				oColorToReturn = m_oaColors[0];
			} //End if
			else if (nCurrentCluster == m_naPercTimeInColor.Length - 1 && fPercTimeElapsed > m_naPercTimeInColor[nCurrentCluster]) { //We're in the last time interval of the particles life...
				fWeightedPrevColor = 0;
				oColorToReturn = m_oaColors[nCurrentCluster];
			} //End else if
			else {
				// This is the progress between the previous stop and this one. For example, with
				// stops {0.5, 1.0} and 75% elapsed, (0.75 - 0.5) / (1.0 - 0.5) = 0.5.
				fWeightedPrevColor = (float)((fPercTimeElapsed - (float)m_naPercTimeInColor[nCurrentCluster-1]) / (m_naPercTimeInColor[nCurrentCluster] - m_naPercTimeInColor[nCurrentCluster-1]));

				//Percentages Perfect...
				oColorToReturn = ColorOperator.Lerp(m_oaColors[nCurrentCluster], m_oaColors[nCurrentCluster-1], 1.0f - fWeightedPrevColor);
			} //End else
			

			return oColorToReturn.ToArgb();
		} //End GetParticleColor

		//For use with particle types...
		public virtual void KillParticle(DSParticle oParticle) {
			//Use this to cause certain events to happen when a particle dies...
		} //End KillParticle

		public virtual void CreateNewParticle(DSParticle oParticle) {
			//Does nothing in this overload
		} //End CreateNewParticle

		/// <summary>
		/// Draws all live particles in batches of m_nFlush through a ring-buffered dynamic vertex
		/// buffer. oViewUpperLeft is the screen position of the view's upper-left corner.
		/// </summary>
		public virtual void Render(Microsoft.DirectX.Direct3D.Device o3DDevice, Vector2 oViewUpperLeft) {
			//Renders the particle system
			PointVertex[] v = null;
			int nCurrentParticle = 0, nPoint = 0;
			Microsoft.DirectX.Vector3 vCurrentLocation;

			//Get the image for the particles...
			Texture oTexure = null;

			try {
				DSBufferDebug.Inst().WriteToDebug(this.m_sDebugPath, m_bDebugMode, 3, "Starting ParticleManager.Render");
				// An empty or null texture name falls back to the shared "System_Particle"
				// texture.
				if (m_sParticleTexture != null && m_sParticleTexture.Length > 0)
					oTexure = DSResourceManager.GetGlobalInstance().GetTexture(m_sParticleTexture);
				else
					oTexure = DSResourceManager.GetGlobalInstance().GetTexture("System_Particle");

				//Set up the device and the textures...
				o3DDevice.SetTexture(0, oTexure);
				o3DDevice.SetStreamSource(0, m_oVertexBuffer, 0);
				o3DDevice.VertexFormat = PointVertex.Format;

				//Set renderstate
				o3DDevice.RenderState.ZBufferWriteEnable = false;

				o3DDevice.RenderState.AlphaBlendEnable = true;
				o3DDevice.RenderState.SourceBlend = Blend.One;
				o3DDevice.RenderState.DestinationBlend = Blend.One;
				o3DDevice.RenderState.PointSpriteEnable = true;
				o3DDevice.RenderState.PointScaleEnable = (false);
				o3DDevice.RenderState.PointSize = m_fParticleSize;
				o3DDevice.RenderState.PointSizeMin = 0.0f;
				o3DDevice.RenderState.PointScaleA = 0.0f;
				o3DDevice.RenderState.PointScaleB = 0.0f;
				o3DDevice.RenderState.PointScaleC = 1.0f;
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorOperation, (int)TextureOperation.Modulate);
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorArgument1, (int)TextureArgument.TextureColor);
				o3DDevice.SetTextureStageState(0, TextureStageStates.ColorArgument2, (int)TextureArgument.Diffuse);
				o3DDevice.SetTextureStageState(0, TextureStageStates.AlphaOperation, (int)TextureOperation.SelectArg1);
				o3DDevice.SetTextureStageState(0, TextureStageStates.AlphaArgument1, (int)TextureArgument.TextureColor);
				o3DDevice.SetTextureStageState(1, TextureStageStates.ColorOperation, (int)TextureOperation.Disable);
				o3DDevice.SetTextureStageState(1, TextureStageStates.AlphaOperation, (int)TextureOperation.Disable);

				//Now its time to cue up and render the particles...
				m_nBaseParticle += m_nFlush;
				if (m_nBaseParticle >= m_nDiscard) {
					m_nBaseParticle = 0;
				}

				v = (PointVertex[])m_oVertexBuffer.Lock(m_nBaseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex),
					((m_nBaseParticle != 0) ? LockFlags.NoOverwrite : LockFlags.Discard), new int[] { m_nFlush });
			
				//Loop through the particle list and add each particle
				foreach (DSParticle oParticle in m_oParticlesList) {

					// Pixel coordinates are mapped to clip space, with Y flipped. For example, on
					// an 800-wide view at X 0, pixel 400 maps to 0 and pixel 0 maps to -1.
					vCurrentLocation = new Vector3((oParticle.m_vPosition.X - (oViewUpperLeft.X + o3DDevice.Viewport.Width/2.0f)) / (o3DDevice.Viewport.Width/2.0f), ((oViewUpperLeft.Y + o3DDevice.Viewport.Height/2.0f) - oParticle.m_vPosition.Y) / (o3DDevice.Viewport.Height/2.0f), 0);

					v[nPoint].v = vCurrentLocation;
					v[nPoint].color = this.GetParticleColor(oParticle);
					nPoint++;

					// A full batch is unlocked and drawn, and the next slice is locked, before the
					// loop writes past the m_nFlush vertices of the current lock.
					if (++nCurrentParticle == m_nFlush) {
						// Flush if batch is full
						DSBufferDebug.Inst().WriteToDebug(this.m_sDebugPath, m_bDebugMode, 4, "Flush the buffer");
						m_oVertexBuffer.Unlock();
						o3DDevice.DrawPrimitives(PrimitiveType.PointList, m_nBaseParticle, nCurrentParticle);

						m_nBaseParticle += m_nFlush;
						if (m_nBaseParticle>=m_nDiscard) {
							m_nBaseParticle = 0;
						}
					
						v = (PointVertex[])m_oVertexBuffer.Lock(m_nBaseParticle * DXHelp.GetTypeSize(typeof(PointVertex)), typeof(PointVertex),
							((m_nBaseParticle != 0) ? LockFlags.NoOverwrite : LockFlags.Discard), new int[] { m_nFlush });

						nPoint = 0; //Reset
						nCurrentParticle = 0; //Reset
					} //End if
				} //End foreach

				//Check to see if there is anything left to flush...
				m_oVertexBuffer.Unlock();
				if (nCurrentParticle > 0) {
					//There is, flush it...
					o3DDevice.DrawPrimitives(PrimitiveType.PointList, m_nBaseParticle, nCurrentParticle);
				}

				// Point sprites are switched off so that later drawing on the shared device does
				// not inherit them.
				o3DDevice.RenderState.PointSpriteEnable = (false);
				o3DDevice.RenderState.PointScaleEnable = (false);

				return;
			} //End Try
			catch (Exception err) {
				throw new Exception("IxtaLia.ParticleManager.Render Failed.", err);
			} //End Catch
		}

		#region Properties...
		//Read-Only
		public long ParticleCount {
			// Counts the list, so it always matches the live particles.
			get {
				return this.m_oParticlesList.Count;
			}
		} //End ParticleCount

		//Read-Write
		public Vector2 Gravity {
			get {
				return m_vGravity;
			}

			set {
				m_vGravity = value;
			}
		} //End Gravity

		public Vector2 EmitterPosition {
			get {
				return m_vEmitterPosition;
			}

			set {
				m_vEmitterPosition = value;
			}
		} //End EmitterPosition

		public Vector2 EmitterDirection {
			get {
				return m_vEmitterDirection;
			}

			set {
				m_vEmitterDirection = value;
			}
		} //End EmitterDirection

		public Vector2 EmittersVelocity {
			get {
				return m_vEmittersVelocity;
			}

			set {
				m_vEmittersVelocity = value;
			}
		} //End EmittersVelocity

		public double EmitterRangeInRad {
			get {
				return m_nEmitterRangeInRad;
			}

			set {
				m_nEmitterRangeInRad = value;
			}
		} //End EmitterRangeInRad
		
		public double ParticleLifeTimeInSeconds {
			get {
				return m_dParticleLifeTimeInSeconds;
			}

			set {
				m_dParticleLifeTimeInSeconds = value;
			}
		} //End ParticleLifeTimeInSeconds
		
		public double ParticleManagerLifeTimeInSeconds {
			get {
				return m_dParticleManagerLifeTimeInSeconds;
			}

			set {
				m_dParticleManagerLifeTimeInSeconds = value;
			}
		} //End ParticleManagerLifeTimeInSeconds

		public virtual string GUID {
			get {
				return m_sGUID;
			}

			set {
				m_sGUID = value;
			}
		} //End GUID

		public float ParticleSize {
			get {
				return m_fParticleSize;
			}

			set {
				m_fParticleSize = value;
			}
		} //End ParticleSize
		
		public bool RunDown {
			get {
				return m_bRunDown;
			}

			set {
				m_bRunDown = value;
			}
		} //End RunDown

		public bool OneShot {
			get {
				return m_bOneShot;
			}

			set {
				m_bOneShot = value;
			}
		} //End OneShot

		public bool EmitParticles {
			get {
				return m_bEmitParticles;
			}

			set {
				m_bEmitParticles = value;
			}
		} //End EmitParticles
		
		public float EmitVelocity {
			get {
				return m_fEmitVel;
			}

			set {
				m_fEmitVel = value;
			}
		} //End EmitVelocity

		public bool DebugMode {
			get {
				return m_bDebugMode;
			}

			set {
				//If no set active let it go
				if (!m_bDebugMode && value) {
					//Were going from off to on
					if (m_sDebugPath.Length == 0) {
						//Create a new path to the file...
						m_sDebugPath = DSMisc.GetDevelopmentAppPath() + "DSParticleMgr_DebugFile_" + System.DateTime.Now.ToString("yyyy-MM-dd hh") + "h" + System.DateTime.Now.ToString("mm") + "m" + System.DateTime.Now.ToString("ss") + "s.OUT";
						// A header is written only when a new path is generated here. A path that
						// is already set gets no header.
						DSBufferDebug.Inst().WriteToDebug(this.DebugPath, value, false, 0, "\r\n\r\nStarting Debug Log File For DSParticleManager\r\n--------------------------------------------");
					} //End if
				} //End if
				else if (m_bDebugMode && !value) {
					//Were going from on to off
					m_sDebugPath = "";
				} //End else if
				m_bDebugMode = value;
			}
		} //End DebugMode

		public string DebugPath {
			get {
				return m_sDebugPath;
			}

			set {
				m_sDebugPath = value;
				// Turning debug off and on again re-runs the on-transition in the DebugMode
				// setter.
				if (m_bDebugMode) {
					//Restart it...
					this.DebugMode = false;
					this.DebugMode = true;
				} //End if
			}
		} //End DebugPath

		//Read-Only
		public double CurrentTime {
			get {
				return m_dCurrentTime;
			}
		} //End CurrentTime

		public double NumParticlesToEmit {
			get {
				return m_nNumParticlesToEmit;
			}

			set {
				m_nNumParticlesToEmit = value;
			}
		} //End NumParticlesToEmit

		public IxtaLia.DSParticleSystem ParticleSystem {
			get {
				return m_oParticleSystem;
			}

			set {
				m_oParticleSystem = value;
			}
		} //End ParticleSystem

		public long MaxNumParticlesToEmit {
			get {
				return m_nMaxNumParticlesToEmit;
			}

			set {
				m_nMaxNumParticlesToEmit = value;
			}
		} //End MaxNumParticlesToEmit

		public int ParticlesLimit {
			get {
				return m_nParticlesLimit;
			}

			set {
				m_nParticlesLimit = value;
			}
		} //End ParticlesLimit

        public string ParticleTexture {
            get {
                return m_sParticleTexture;
            }

            set {
                m_sParticleTexture = value;
            }
        } //End ParticleTexture
		#endregion

		#region GetterSetters...
		public System.Drawing.Color[] Colors {
			get {
				return m_oaColors;
			}

			set {
				m_oaColors = value;
			}
		} //End Colors

		public double[] PercTimeInColor {
			get {
				return m_naPercTimeInColor;
			}

			// The array is stored before it is checked, so an out-of-order array throws but stays
			// assigned.
			set {
				m_naPercTimeInColor = value;

				//Make sure the percent time is proper...
				for (int i = 1; i < m_naPercTimeInColor.Length; i++) {
					// Stops must not decrease. Equal neighbours are allowed and make a hard colour
					// switch.
					if (m_naPercTimeInColor[i-1] > m_naPercTimeInColor[i]) {
						//We've got to exception...
						throw new Exception("The percent time is cumulative, each percent time field should be the previous value plus some new percent.");
					} //End if
				} //End for
			}
		} //End PercTimeInColor

		#region ProtectedMembers...
		protected int BaseParticle {
			get {
				return m_nBaseParticle;
			}

			set {
				m_nBaseParticle = value;
			}
		} //End BaseParticle

		protected Microsoft.DirectX.Direct3D.VertexBuffer VertexBuffer {
			get {
				return m_oVertexBuffer;
			}

			set {
				m_oVertexBuffer = value;
			}
		} //End VertexBuffer

		protected int Flush {
			get {
				return m_nFlush;
			}

			set {
				m_nFlush = value;
			}
		} //End Flush

		protected int Discard {
			get {
				return m_nDiscard;
			}

			set {
				m_nDiscard = value;
			}
		} //End Discard

		protected System.Collections.ArrayList ParticlesList {
			get {
				return m_oParticlesList;
			}

			set {
				m_oParticlesList = value;
			}
		} //End ParticlesList
		#endregion
		#endregion

		/// <summary>
		/// The layout must match Format, position then diffuse, because the buffer is created and
		/// drawn with that format.
		/// </summary>
		public struct PointVertex {
			public Vector3 v;
			public int color;
			public static readonly Microsoft.DirectX.Direct3D.VertexFormats Format = (Microsoft.DirectX.Direct3D.VertexFormats)(Microsoft.DirectX.Direct3D.VertexFormats.Diffuse | Microsoft.DirectX.Direct3D.VertexFormats.Position);
		} //End PointVertex
		
	} //End DSParticleManager
} //End IxtaLia
