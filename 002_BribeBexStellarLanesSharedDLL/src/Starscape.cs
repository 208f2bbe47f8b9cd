/*
 * Keeps four layers of 200 random screen-space star points and draws them as a parallax
 * background. AdvanceStarScape scrolls each layer by a smaller share of the camera motion and
 * wraps stars that leave the screen. AdjustZoomLevel pulls stars toward or pushes them away from
 * the screen center and refills the emptied borders. RenderStarScape streams the visible points
 * through a dynamic vertex buffer in additive point-sprite batches. All of them work on the same
 * m_oStars layers, which the constructor fills through RandomizeStars, in pixels with Y growing
 * downward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using IxtaLia;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for Starscape.
	/// </summary>
	public class Starscape
	{
		private DSGameEngine m_oGameEngine = null;
		private VertexBuffer m_oStarVertexBuffer = null;
		/// <summary>
		/// A higher layer index scrolls slower and draws dimmer.
		/// </summary>
		private ArrayList[] m_oStars = new ArrayList[4];
		/// <summary>
		/// Vertex offset of the current batch in the ring buffer; starting at the buffer size makes
		/// the first render wrap to 0 and lock with Discard.
		/// </summary>
		private int m_nBaseParticle = 2048;
		/// <summary>
		/// One point sprite: position plus packed ARGB diffuse color, matching Format.
		/// </summary>
		private struct PointVertex
		{
			public Vector3 v;
			public int color;
			public static readonly VertexFormats Format = VertexFormats.Diffuse | VertexFormats.Position;
		};

		public Starscape(DSGameEngine oGameEngine)
		{
			m_oGameEngine = oGameEngine;
			RandomizeStars();
		}

		/// <summary>
		/// Replaces every layer with 200 fresh points spread uniformly over the current screen
		/// size.
		/// </summary>
		public void RandomizeStars()
		{
			Vector2 vStarCoors = Vector2.Empty;

			for(int a=0; a<m_oStars.Length; a++)
			{
				m_oStars[a] = new ArrayList();
				for(int b=0; b < (200); b++)
				{
					vStarCoors = new Vector2((float)(DSMisc.GetRnd() * m_oGameEngine.ScreenWidth), 
						(float)(DSMisc.GetRnd() * m_oGameEngine.ScreenHeight));
					m_oStars[a].Add(vStarCoors);
				}
			}
		}

		public void AdjustZoomLevel(double nPercentZoomChange)
		{
			int nStarID = 0;
			int nSize = 0;
			double nDeltaX = 0;
			double nDeltaY = 0;
			double nDirectionalZoom = 0;
			double nProb = 0;
			double nPortion = 0;
			double nOverallPortion = 0;
			double nVolume = 0;
			Vector2 vStarCoors = Vector2.Empty;
			Rectangle oNextRect = Rectangle.Empty;
			List<Rectangle> oaZoomInSpots = null;

			// Works out to 1 / nPercentZoomChange, e.g. 0.8 for a change of 1.25.
			nDirectionalZoom = m_oGameEngine.ScreenWidth / 2.0 /
				((m_oGameEngine.ScreenWidth / 2.0) * nPercentZoomChange);

			//examine existing stars
			for(int a=0; a<m_oStars.Length; a++)
			{
				// Bounded by the first layer's count; RandomizeStars gives every layer 200 stars.
				for(int b=0; b<m_oStars[0].Count; b++)
				{
					vStarCoors = (Vector2)m_oStars[a][b];
					nDeltaX = vStarCoors.X - (m_oGameEngine.ScreenWidth / 2.0);
					nDeltaY = vStarCoors.Y - (m_oGameEngine.ScreenHeight / 2.0);
					// Zooming in scales each offset from the center by 1/p, so 100 becomes 80 for
					// p = 1.25; zooming out scales by 2 - p, so p = 0.8 turns 100 into 120. A
					// change of exactly 1 leaves positions as they are and skips both refill
					// branches below.
					if(nPercentZoomChange > 1) 
					{
						//new X,Y will be the delta*zoom
						m_oStars[a][b] = new Vector2(
							(float)((m_oGameEngine.ScreenWidth / 2.0) + (nDeltaX * nDirectionalZoom)), 
							(float)((m_oGameEngine.ScreenHeight / 2.0) + (nDeltaY * nDirectionalZoom)));
					}
					else 
					{
						m_oStars[a][b] = new Vector2( 
							(float)((m_oGameEngine.ScreenWidth / 2.0) + (nDeltaX * (2 - nPercentZoomChange))), 
							(float)((m_oGameEngine.ScreenHeight / 2.0) + (nDeltaY * (2 - nPercentZoomChange))));
					}
				}
			}

			//Zooming in, find spots where star should be used to fill the view holes
			if(nPercentZoomChange > 1)
			{
				//Get a list of the directional zoom spots
				oaZoomInSpots = this.GetZoomInSpots(nDirectionalZoom);

				//get volume
				nVolume = CalculateVolume(oaZoomInSpots);

				//now generate stars
				for(int a=0; a < m_oStars.Length; a++)
				{
					//iterate the number of stars to be generated for the layer
					{
						// Relocates (p - 1) of the layer's stars, e.g. 50 of 200 for p = 1.25,
						// each taken from a random existing index, which may repeat.
						for(int b=0; b < ((nPercentZoomChange-1) * m_oStars[a].Count); b++)
						{
							nStarID = DSMisc.GetRnd(0, m_oStars[a].Count-1);
							nProb = DSMisc.GetRnd(0, nVolume);
							nOverallPortion = 0;
							nSize = 0;
							//Now determine which region the star will be assigned to..
							//Using a price is right algorithm, place the star in the equation
							//based on its random volume and the sizes that it fits in
							for(int c=0; c < oaZoomInSpots.Count; c++)
							{
								oNextRect = oaZoomInSpots[c];
								nOverallPortion += oNextRect.Height * oNextRect.Width;
								// Picks a band with odds set by its area, walking a running total;
								// with areas 48000, 48000, 38400, 38400 a draw of 100000 passes
								// the first two and lands in the left band.
								if(nProb <= nOverallPortion)
								{
									break;
								}
								nSize++;
							}
							// nSize reaches 4 only when the draw is larger than the summed area of
							// all four bands.
							if(nSize >= 4) 
							{
								throw new Exception("Unable to find spot for new star.");
							}
							//Now given the location, set the star
							oNextRect = oaZoomInSpots[nSize];
							m_oStars[a][nStarID] = new Vector2(
								DSMisc.GetRnd(oNextRect.Left, oNextRect.Right), 
								DSMisc.GetRnd(oNextRect.Top, oNextRect.Bottom));
						}
					}
				}//end for star layers
			}//end zoom in
			else if(nPercentZoomChange < 1) 
			{
				//zooming out star locations could be used for the screen edges
				//but that would look a little strange.  Instead just put some stars
				//on the edges..  move the ones that are off the screen to somewhere
				//on the screen.
				for(int a=0; a < m_oStars.Length; a++)
				{
					for(int b=0; b < m_oStars[a].Count; b++)
					{
						vStarCoors = (Vector2)m_oStars[a][b];
						if(vStarCoors.X > m_oGameEngine.ScreenWidth || vStarCoors.X < 0 ||
							vStarCoors.Y > m_oGameEngine.ScreenHeight || vStarCoors.Y < 0)
						{
							// Stars pushed off screen by zooming out go to a random on-screen
							// point, since the edges are not refilled otherwise.
							m_oStars[a][b] = new Vector2(
								DSMisc.GetRnd(0,m_oGameEngine.ScreenWidth),
								DSMisc.GetRnd(0,m_oGameEngine.ScreenHeight));
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the four bands left empty once stars are scaled toward the center by
		/// nPercChange: full-width top and bottom strips, then left and right strips between them.
		/// For 800x600 and 0.8 the top is y 0 to 60, the bottom 540 to 600, the left x 0 to 80 and
		/// the right 720 to 800, the side strips spanning y 60 to 540.
		/// </summary>
		private List<Rectangle> GetZoomInSpots(double nPercChange)
		{
			List<Rectangle> oaZoomInSpots = new List<Rectangle>();
			Rectangle rectAdd = Rectangle.Empty;
			rectAdd = GetRect(
				0, 
				0, 
				m_oGameEngine.ScreenWidth, 
				(int)((m_oGameEngine.ScreenHeight / 2.0) - ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)));
			oaZoomInSpots.Add(rectAdd);

			rectAdd = GetRect(
				0, 
				(int)((m_oGameEngine.ScreenHeight / 2.0) + ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)),
				m_oGameEngine.ScreenWidth, 
				m_oGameEngine.ScreenHeight);
			oaZoomInSpots.Add(rectAdd);

			rectAdd = GetRect(
				0, 
				(int)((m_oGameEngine.ScreenHeight / 2.0) - ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)),
				(int)((m_oGameEngine.ScreenWidth / 2.0) - ((m_oGameEngine.ScreenWidth / 2.0) * nPercChange)),
				(int)((m_oGameEngine.ScreenHeight / 2.0) + ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)));
			oaZoomInSpots.Add(rectAdd);
			rectAdd = GetRect(
				(int)((m_oGameEngine.ScreenWidth / 2.0) + ((m_oGameEngine.ScreenWidth / 2.0) * nPercChange)), 
				(int)((m_oGameEngine.ScreenHeight / 2.0) - ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)),
				m_oGameEngine.ScreenWidth, 
				(int)((m_oGameEngine.ScreenHeight / 2.0) + ((m_oGameEngine.ScreenHeight / 2.0) * nPercChange)));
			oaZoomInSpots.Add(rectAdd);
			
			return oaZoomInSpots;
		}

		private double CalculateVolume(List<Rectangle> oaRects)
		{
			double nVolume = 0;
			foreach(Rectangle rect in oaRects)
			{
				nVolume += (rect.Width * rect.Height);
			}
			return nVolume;
		}

		/// <summary>
		/// Builds a Rectangle from two corners, truncating to int; width and height are the corner
		/// differences.
		/// </summary>
		private Rectangle GetRect(double nX1, double nY1, double nX2, double nY2) 
		{
			Rectangle rectToRet = Rectangle.Empty;
			rectToRet = new Rectangle((int)nX1, (int)nY1, (int)(nX2 - nX1), (int)(nY2 - nY1));
			return rectToRet;
		}

		public void AdvanceStarScape(double nCurrentZoom, Vector2 vDeltaMotion)
		{
			double nScreenMidX = this.m_oGameEngine.ScreenWidth / 2.0;
			double nScreenMidY = this.m_oGameEngine.ScreenHeight / 2.0;
			Vector2 vLayerShift = Vector2.Empty;
			Vector2 vStar = Vector2.Empty;

			for(int a=0; a < m_oStars.Length; a++)
			{
				for(int b=0; b < this.m_oStars[a].Count; b++)
				{
					if(b >= this.m_oStars[a].Count)
					{
						break;
					}
					vStar = (Vector2)m_oStars[a][b];
					// The layer factor 0.55 - 0.15a gives 0.55, 0.40, 0.25 and 0.10 for layers 0
					// to 3 and is scaled by zoom; stars move against the motion, so motion 10 at
					// zoom 1 shifts layer 0 by 5.5 pixels.
					vLayerShift = new Vector2(vDeltaMotion.X * ((.55f - (.15f * a))) * (float)nCurrentZoom,
						vDeltaMotion.Y * ((.55f - (.15f * a))) * (float)nCurrentZoom);
					//Translation
					m_oStars[a][b] = new Vector2(vStar.X - vLayerShift.X, vStar.Y - vLayerShift.Y);
					//check bounds to see if it needs to be repositioned

					vStar = (Vector2)m_oStars[a][b];
					// A star more than 10 pixels past an edge reappears just beyond the opposite
					// edge with its other coordinate kept; each check reads the already translated
					// position.
					if(vStar.X < -10)
					{
						m_oStars[a][b] = new Vector2(((float)DSMisc.GetRnd(
							m_oGameEngine.ScreenWidth, m_oGameEngine.ScreenWidth + 10)), vStar.Y);
					}
					if(vStar.X > m_oGameEngine.ScreenWidth + 10)
					{
						m_oStars[a][b] = new Vector2(((float)DSMisc.GetRnd(0, 0 - 10)),vStar.Y);
					}
					if(vStar.Y < -10)
					{
						m_oStars[a][b] = new Vector2(vStar.X, (float)DSMisc.GetRnd(
							m_oGameEngine.ScreenHeight, m_oGameEngine.ScreenHeight+10));
					}
					if(vStar.Y > m_oGameEngine.ScreenHeight + 10)
					{
						m_oStars[a][b] = new Vector2(vStar.X, (float)DSMisc.GetRnd(0,0 - 10));
					}
				}
			}
		}

		public void RenderStarScape()
		{
			// Empty bounds turn off the extra rectangle filter.
			RenderStarScape(Rectangle.Empty);
		}

		//Don't render any stars that would be off screen
		public void RenderStarScape(Rectangle oValidScreenBounds)
		{
			const int __LOCAL_nMAX_PARTICLES = 2048;
			const int __LOCAL_nDISCARD_SIZE = 512;
			int nVertexBufferSize = __LOCAL_nMAX_PARTICLES;
			int nDiscardSize = __LOCAL_nDISCARD_SIZE;
			PointVertex[] data = null;
			int nCount = 0;
			int nIndex = 0;

			int nPointColor = 0;
			Vector3 vPoint = Vector3.Empty; 
			string sStateBlockKey = "Star Scape Capture Block";
			Texture oCurrentStarTexture = null;			
			Device oSpriteDevice = m_oGameEngine.Direct3DDevice;

			//Get the rendering state back to normal -- 1st step
			this.m_oGameEngine.CaptureStateBlock(sStateBlockKey);

			if(m_oStarVertexBuffer == null)
			{
				// Created on first render: a dynamic, write-only, default-pool buffer of 2048
				// point vertices, used as a ring of four 512-vertex slots.
				m_oStarVertexBuffer = new VertexBuffer(typeof(PointVertex), 
					nVertexBufferSize, oSpriteDevice, Usage.WriteOnly | 
					Usage.Dynamic | Usage.Points, PointVertex.Format, Pool.Default);
			}

			oSpriteDevice.RenderState.Lighting = false;
			oSpriteDevice.SetTransform(TransformType.World, Matrix.Identity);
			oSpriteDevice.SetTransform(TransformType.View, Matrix.Identity);
			// Maps pixel coordinates directly, with top 0 and bottom ScreenHeight so Y grows
			// downward like star positions.
			oSpriteDevice.SetTransform(TransformType.Projection, 
				Matrix.OrthoOffCenterLH(0, m_oGameEngine.ScreenWidth, 
				m_oGameEngine.ScreenHeight, 0, 0.0f, 1000.0f));
			oCurrentStarTexture = DSResourceManager.GetGlobalInstance().GetTexture("Star Particle Texture");
			oSpriteDevice.SetTexture(0, oCurrentStarTexture);
			oSpriteDevice.SetStreamSource(0, m_oStarVertexBuffer, 0);
			oSpriteDevice.VertexFormat = PointVertex.Format;

			oSpriteDevice.RenderState.ZBufferWriteEnable = false;
			oSpriteDevice.RenderState.AlphaBlendEnable = true;
			// One/One blending adds each star's color to what is behind it.
			oSpriteDevice.RenderState.SourceBlend = Blend.One;
			oSpriteDevice.RenderState.DestinationBlend = Blend.One;

			// With both stages disabled, points draw with their vertex diffuse color.
			oSpriteDevice.SetTextureStageState(0, TextureStageStates.ColorOperation, 
				(int)TextureOperation.Disable);
			oSpriteDevice.SetTextureStageState(0, TextureStageStates.AlphaOperation, 
				(int)TextureOperation.Disable);
			oSpriteDevice.SetTextureStageState(1, TextureStageStates.ColorOperation, 
				(int)TextureOperation.Disable);
			oSpriteDevice.SetTextureStageState(1, TextureStageStates.AlphaOperation, 
				(int)TextureOperation.Disable);

			oSpriteDevice.RenderState.PointSpriteEnable = true;
			oSpriteDevice.RenderState.PointScaleEnable = false;
			oSpriteDevice.RenderState.PointSize = 1.0F;
			oSpriteDevice.RenderState.PointSizeMin = 0.0f;
			oSpriteDevice.RenderState.PointScaleA = 0f ;
			oSpriteDevice.RenderState.PointScaleB = 0f ;
			oSpriteDevice.RenderState.PointScaleC = 1f ;

			//Setup the starscape vertex buffer
			this.m_nBaseParticle += nDiscardSize;
			// The slot has just moved 512 vertices; reaching 2048 wraps to 0, where Discard gets a
			// fresh buffer, while other slots lock with NoOverwrite so the device can keep reading
			// earlier batches.
			if((this.m_nBaseParticle) >= (nVertexBufferSize))
			{
				this.m_nBaseParticle = 0;
			}
			// The lock offset is in bytes: vertex index times vertex size.
			data = 
				(PointVertex[])m_oStarVertexBuffer.Lock((int)
				(this.m_nBaseParticle * DXHelp.GetTypeSize(typeof(PointVertex))), 
				typeof(PointVertex), (this.m_nBaseParticle > 0) ? 
				LockFlags.NoOverwrite : LockFlags.Discard, nDiscardSize);

			for(int a=0; a < m_oStars.Length; a++)
			{
				if(m_oStars[a] != null)
				{
					for(int b=0; b < this.m_oStars[a].Count; b++)
					{
						nPointColor = 0;
						Vector2 vScreenStar = (Vector2)m_oStars[a][b];

						// In each layer the first three stars are yellow, red and blue and the
						// rest gray; each deeper layer loses 40 per channel, clamped at 0, so
						// yellow in layer 2 is (175, 175, 0), blue loses 40 more on its blue
						// channel, and gray falls from 180 to 90.
						if(b < 1)
						{
							nPointColor = Color.FromArgb(
								Math.Max(0,Color.Yellow.R - (a * 40)),
								Math.Max(0,Color.Yellow.G - (a * 40)),
								Math.Max(0,Color.Yellow.B - (a * 40))).ToArgb();
						}
						else if(b < 2)
						{
							nPointColor = Color.FromArgb(
								Math.Max(0,Color.Red.R - (a * 40)),
								Math.Max(0,Color.Red.G - (a * 40)),
								Math.Max(0,Color.Red.B - (a * 40))).ToArgb();
						}
						else if(b < 3)
						{
							nPointColor = Color.FromArgb(
								Math.Max(0,Color.Blue.R - (a * 40)),
								Math.Max(0,Color.Blue.G - (a * 40)),
								Math.Max(0,Color.Blue.B - ( 40 + (a * 40)))).ToArgb();
						}
						else
						{
							nPointColor = Color.FromArgb(180 - (a * 30), 180 - (a * 30), 180 - (a * 30)).ToArgb();
						}
						//screen mid point
						float nCenterX = m_oGameEngine.ScreenWidth / 2.0f;
						float nCenterY = m_oGameEngine.ScreenHeight / 2.0f;

						//determine the opening position based on the current screen mid point
						vPoint = new Vector3(nCenterX - (nCenterX - vScreenStar.X), 
							nCenterY - (nCenterY - vScreenStar.Y), 0);

						// The point is the star's own position; only points on screen, edges
						// included, are written, and non-empty bounds also require them strictly
						// inside.
						if((vPoint.X >= 0) && (vPoint.X <= m_oGameEngine.ScreenWidth) && 
							vPoint.Y >= 0 && vPoint.Y <= m_oGameEngine.ScreenHeight)
						{
							if(oValidScreenBounds == Rectangle.Empty ||
								(vPoint.X < oValidScreenBounds.Right && vPoint.X > oValidScreenBounds.Left &&
								vPoint.Y < oValidScreenBounds.Bottom && vPoint.Y > oValidScreenBounds.Top))
							{
								data[nIndex].v = vPoint;
								data[nIndex].color = nPointColor;

								nIndex++;
								// A full 512-vertex batch is drawn and the next slot locked, so
								// 800 visible stars draw as 512 then 288.
								if((++nCount) == nDiscardSize)
								{
									m_oStarVertexBuffer.Unlock();
									oSpriteDevice.DrawPrimitives(PrimitiveType.PointList, this.m_nBaseParticle, nCount);
									
									this.m_nBaseParticle += nDiscardSize;
									if((this.m_nBaseParticle) >= (nVertexBufferSize))
									{
										this.m_nBaseParticle = 0;
									}
									
									data = 
										(PointVertex[])m_oStarVertexBuffer.Lock((int)
										(this.m_nBaseParticle * 
										DXHelp.GetTypeSize(typeof(PointVertex))), 
										typeof(PointVertex), (this.m_nBaseParticle > 0) ? 
										LockFlags.NoOverwrite : LockFlags.Discard, nDiscardSize);
									nIndex = 0;
									nCount = 0;
								}
							}
						}
					}
				}
			}
			// Draws the last partial batch; after an exact multiple of 512 the fresh lock is
			// released with nothing drawn.
			m_oStarVertexBuffer.Unlock();
			if(nCount > 0)
			{
				oSpriteDevice.DrawPrimitives(PrimitiveType.PointList, this.m_nBaseParticle, nCount);
			}

			// Resets the point and blend states set above before the saved block is applied.
			oSpriteDevice.RenderState.PointSpriteEnable = false;
			oSpriteDevice.RenderState.PointScaleEnable = false;
			oSpriteDevice.RenderState.ZBufferWriteEnable = true;
			oSpriteDevice.RenderState.AlphaBlendEnable = false;

			this.m_oGameEngine.ApplyStateBlock(sStateBlockKey);

		}
	}
}
