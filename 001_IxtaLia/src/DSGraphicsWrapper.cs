#pragma warning restore 1591

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxtaLia
{
	/// <summary>
	/// Provides the ground 2D and 3D functions for screen rendering with DirectX.
	/// </summary>
	public class DSGraphicsWrapper
	{
		// Sprites Scaling Precaculation
		private Sprite       m_oSpriteEngine;
		private double       m_n2DSpriteScalingPreCalculation_X;
		private double       m_n2DSpriteScalingPreCalculation_CalcSrcWidth;
		private double       m_n2DSpriteScalingPreCalculation_CalcTrgWidth;
		private double       m_n2DSpriteScalingPreCalculation_Y;
		private double       m_n2DSpriteScalingPreCalculation_CalcSrcHeight;
		private double       m_n2DSpriteScalingPreCalculation_CalcTrgHeight;
		private string		 m_cFontName = "Arial";
		private Vector2		 m_oFontSize = new Vector2();
		private bool		 m_bHasFocus = true;

		// Stats
		private long		 m_nPolygonsRendered;

		/// <summary>
		/// The Windows Forms control to host the game.
		/// </summary>
		private Control			  m_oWinForm				 = null;
		private Device		      m_oDirect3DDevice          = null;
		private Microsoft.DirectX.Direct3D.Font m_oFontArial   = null;
		private Form              m_oTopmostForm             = null;
		private Vector2           m_o2DWorldViewUpperLeft;
		private string			  m_sBackBufferSize = "";

		/// <summary>
		/// Constructors
		/// </summary>
		public DSGraphicsWrapper()
		{
		}

		public void Initialize( Control oCtrl, bool bFullScreen, Vector2 vResolutionForFullScreen ) 
		{
			PresentParameters oPresentParams;

			// A reference to the Win Form.
			m_oWinForm = oCtrl;

			// Create an Event Handler for the Topmost Winodow Form.
			TopmostForm.Disposed	+= new EventHandler(this.Disposed);
			TopmostForm.Deactivate	+= new EventHandler(this.Deactivate);
			TopmostForm.Activated	+= new EventHandler(this.Activated);
			TopmostForm.Resize		+= new EventHandler(this.Resize);

			// Set Default Parameters.
			oPresentParams = new PresentParameters();
			oPresentParams.BackBufferCount        = 1;
			oPresentParams.MultiSample            = MultiSampleType.None;
			oPresentParams.MultiSampleQuality     = 0;
			oPresentParams.SwapEffect             = SwapEffect.Discard;
			oPresentParams.EnableAutoDepthStencil = true;
			oPresentParams.AutoDepthStencilFormat = DepthFormat.D16;
			oPresentParams.PresentFlag            = PresentFlag.None;
			oPresentParams.FullScreenRefreshRateInHz      = 0;
			// Immediate presentation does not wait for vertical sync, so frames are shown as soon
			// as they are ready.
			oPresentParams.PresentationInterval   = PresentInterval.Immediate;
			oPresentParams.Windowed               = !bFullScreen;

			// Set Screen Resoultution.
			if( bFullScreen )
			{
				// Full screen uses the requested resolution with a 16-bit back buffer. Windowed
				// mode uses the client area size with a 32-bit buffer.
				oPresentParams.BackBufferWidth    = (int)vResolutionForFullScreen.X;
				oPresentParams.BackBufferHeight   = (int)vResolutionForFullScreen.Y;
				oPresentParams.BackBufferFormat   = Format.R5G6B5;
			}
			else
			{
				oPresentParams.BackBufferWidth    = oCtrl.ClientRectangle.Right  - oCtrl.ClientRectangle.Left;
				oPresentParams.BackBufferHeight   = oCtrl.ClientRectangle.Bottom - oCtrl.ClientRectangle.Top;
				oPresentParams.BackBufferFormat   = Format.X8R8G8B8;
			}

			// Create the Device.
			m_oDirect3DDevice = new Device( 0, DeviceType.Hardware, oCtrl, CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice, new PresentParameters[] { oPresentParams } );

			// Event handlers
			m_oDirect3DDevice.DeviceResizing += new CancelEventHandler( this.DeviceResizing );

			// Sprite Engine.
			m_oSpriteEngine = new Sprite( m_oDirect3DDevice );

			// Event Handlers.
			Resize( null, null );

			// Create the Default Font
			m_oFontArial = new Microsoft.DirectX.Direct3D.Font( m_oDirect3DDevice, 14, 
				0, FontWeight.Normal, 1, false, 
				CharacterSet.Default, Precision.Default, FontQuality.Default, 
				PitchAndFamily.DefaultPitch | PitchAndFamily.FamilyDoNotCare, 
				m_cFontName
				);
			// Fixed average glyph size used by the text clip tests, in pixels. It is set by hand
			// and is not measured from the font.
			m_oFontSize.X = 8;
			m_oFontSize.Y = 17;
		}

		#region Releasing and Handling Lost of Resources

		/// <summary>
		/// Called by the OS when the window is disposed.
		/// </summary>
		public virtual void Disposed(object sender, EventArgs e)
		{
			// Free memory.
			try
			{
				// Errors during disposal are swallowed so closing the window cannot throw. The
				// device is cleared to null so later checks see it is gone.
				if( m_oDirect3DDevice != null )
				{
					m_oDirect3DDevice.Dispose();
					m_oDirect3DDevice = null;
				}
			}
			catch 
			{}
		}

		/// <summary>
		/// Called by the OS when the window is deactivated.
		/// </summary>
		public virtual void Deactivate(object sender, EventArgs e)
		{
			m_bHasFocus = false;
		}

		/// <summary>
		/// Called by the OS when the window is activated.
		/// </summary>
		public virtual void Activated(object sender, EventArgs e)
		{
			m_bHasFocus = true;
		}

		/// <summary>
		/// Called by the OS when the window is resized.
		/// </summary>
		public virtual void Resize(object sender, EventArgs e)
		{
			if( m_oDirect3DDevice != null )
			{
				// The text shows the back buffer size and stays the same on resize, because device
				// resizing is cancelled.
				m_sBackBufferSize	= string.Format( "{0}x{1}", m_oDirect3DDevice.PresentationParameters.BackBufferWidth.ToString(), m_oDirect3DDevice.PresentationParameters.BackBufferHeight.ToString() );
			}
		}

		/// <summary>
		/// Do not allow Device to be resized. Not supported by BribeBex.
		/// </summary>
		protected void DeviceResizing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
		}

		#endregion
		#region Color Arrangement

		/// <summary>
		/// Returns an Aplha RGB appropriatly arranged for DirectX.
		/// </summary>
		/// <param name="nRGB">RGB Value as Input.</param>
		/// <param name="nAlpha">From 0 (none) to 255 (full color).</param>
		public int GetRGBA( int nRGB, int nAlpha )
		{
			int  nColor = 0;
			int  nRed = 0;
			int	 nGreen = 0;
			int	 nBlue = 0;

			nRed   = this.GetRed(nRGB);
			nGreen = this.GetGreen(nRGB);
			nBlue  = this.GetBlue(nRGB);
					
			nColor = this.GetRGBA( nRed, nGreen, nBlue, nAlpha );

			return nColor;
		}

		/// <summary>
		/// Returns an Aplha RGB appropriatly arranged for DirectX. Colors should be between 0 and 255.
		/// </summary>
		/// <param name="nRed">Value of the color red. From 0 to 255 (full color).</param>
		/// <param name="nGreen">Value of the color green. From 0 to 255 (full color).</param>
		/// <param name="nBlue">Value of the color blue. From 0 to 255 (full color).</param>
		/// <param name="nAlpha">From 0 (none) to 255 (full color).</param>
		public int GetRGBA( int nRed, int nGreen, int nBlue, int nAlpha )
		{
			int  nColor = 0;
			
			try 
			{
				// Each part is masked to 8 bits before shifting, so values outside 0..255 wrap and
				// do not spill into the other channels. Example: red 256 becomes 0.
				nColor = ( ( ( nAlpha & 0xff) << 24 ) | ( ( nRed & 0xff) << 16 ) | ( ( nGreen & 0xff) << 8 ) | ( nBlue & 0xff) );
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetRGBA Failed.", eX );
			}

			return nColor;
		}

		/// <summary>
		/// Returns an RGB appropriatly arranged for DirectX. Colors should be between 0 and 255.
		/// </summary>
		/// <param name="nRed">Value of the color red. From 0 to 255 (full color).</param>
		/// <param name="nGreen">Value of the color green. From 0 to 255 (full color).</param>
		/// <param name="nBlue">Value of the color blue. From 0 to 255 (full color).</param>
		public int GetRGB( int nRed, int nGreen, int nBlue )
		{
			int  nColor = 0;

			try
			{
				// Alpha is always set to 255, so the color is fully opaque.
				nColor = ( 0xff << 24 | ( ( nRed & 0xff) << 16 ) | ( ( nGreen & 0xff) << 8 ) | ( nBlue & 0xff) );
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetRGB Failed.", eX );
			}

			return nColor;
		}

		/// <summary>
		/// Get the actual value of the Blue in this DirectX Color.
		/// </summary>
		/// <param name="nColor">Color RGB or ARGB</param>
		/// <returns>The value of Blue 0 - 255</returns>
		public int GetBlue( int nColor )
		{
			int  nBlue = 0;

			try
			{
				// The byte cast keeps the low 8 bits. Example: 0x80FF4020 gives blue 0x20.
				nBlue = (byte)nColor;
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetBlue Failed.", eX );
			}

			return nBlue;
		}

		/// <summary>
		/// Get the actual value of the Green in this DirectX Color.
		/// </summary>
		/// <param name="nColor">Color RGB or ARGB</param>
		/// <returns>The value of Green 0 - 255</returns>
		public int GetGreen( int nColor )
		{
			int  nGreen = 0;

			try
			{
				nGreen = (byte)(nColor >> 8);
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetGreen Failed.", eX );
			}

			return nGreen;
		}
		
		/// <summary>
		/// Get the actual value of the Red in this DirectX Color.
		/// </summary>
		/// <param name="nColor">Color RGB or ARGB</param>
		/// <returns>The value of Red 0 - 255</returns>
		public int GetRed( int nColor )
		{
			int  nRed = 0;

			try
			{
				nRed = (byte)(nColor >> 16);
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetRed Failed.", eX );
			}

			return nRed;
		}
		
		/// <summary>
		/// Get the actual value of the Alpha in this DirectX Color.
		/// </summary>
		/// <param name="nColor">Color RGB or ARGB</param>
		/// <returns>The value of Alpha 0 - 255</returns>
		public int GetAlpha( int nColor )
		{
			int  nAlpha = 0;

			try
			{
				// The arithmetic shift on a negative value is cut back to 0..255 by the byte cast.
				// Example: 0x80FF4020 gives alpha 128.
				nAlpha = (byte)(nColor >> 24);
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.GetAlpha Failed.", eX );
			}

			return nAlpha;
		}
		
		#endregion
		#region 2D Rectangle Draw Functions

		/// <summary>
		/// Renders a 2d texture to the graphics surface.
		/// </summary>
		/// <param name="sTextureKey">Key of Texture to draw to screen. Provided by LoadTexture.</param>
		/// <param name="oSourceRect">Where the texture is in the surface. IF Empty then the real size of the sprite is used.</param>
		/// <param name="oTargetRect">Where to draw exactly on the 2D surface. To ignore X Y just specify the width and height.</param>
		/// <param name="vRotateAround">What point to Rotate around in the target rectangle coordinates.</param>
		/// <param name="nAngle">Angle in Radians from center of rectangle to rotate.</param>
		/// <param name="nPercentTransparent">How Transparent? 0 (Solid) to 1 (Clear). Should be 0 to 1.</param>
		/// <param name="bRelativeToUpperLeftCorner">If false this will take into account the view (AKA Scrolling), It will also take care of Alpha</param>
		/// <param name="nColorARGB">The color associated with each pixel 4 bytes, one for ( 0-255 value ) alpha, red, green, and blue.</param>
		public void RenderTexture2D( string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Vector2 vRotateAround, 
										double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB )
		{
			// An empty clip region is passed, but the flag set to false means clipping is skipped
			// anyway.
			Rectangle oClipRegion = new Rectangle(0,0,0,0);
			this.RenderTexture2D( sTextureKey, oSourceRect, oTargetRect, oClipRegion, false, vRotateAround, nAngle, nPercentTransparent, 
								  bRelativeToUpperLeftCorner, nColorARGB );
		}

		/// <summary>
		/// Renders a 2d texture to the graphics surface.
		/// </summary>
		/// <param name="sTextureKey">Key of Texture to draw to screen. Provided by LoadTexture.</param>
		/// <param name="oSourceRect">Where the texture is in the surface. IF Empty then the real size of the sprite is used.</param>
		/// <param name="oTargetRect">Where to draw exactly on the 2D surface. To ignore X Y just specify the width and height.</param>
		/// <param name="oClippingRegion">Tells what region of real world pixels get drawn.</param>
		/// <param name="vRotateAround">What point to Rotate around in the target rectangle coordinates.</param>
		/// <param name="nAngle">Angle in Radians from center of rectangle to rotate.</param>
		/// <param name="nPercentTransparent">How Transparent? 0 (Solid) to 1 (Clear). Should be 0 to 1.</param>
		/// <param name="bRelativeToUpperLeftCorner">If false this will take into account the view (AKA Scrolling), It will also take care of Alpha</param>
		/// <param name="nColorARGB">The color associated with each pixel 4 bytes, one for ( 0-255 value ) alpha, red, green, and blue.</param>
		public void RenderTexture2D( string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oClippingRegion,
			Vector2 vRotateAround, double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB )
		{			
			this.RenderTexture2D( sTextureKey, oSourceRect, oTargetRect, oClippingRegion, true, vRotateAround, nAngle, nPercentTransparent, 
				bRelativeToUpperLeftCorner, nColorARGB );
		}

		/// <summary>
		/// Renders a 2d texture to the graphics surface.
		/// </summary>
		/// <param name="sTextureKey">Key of Texture to draw to screen. Provided by LoadTexture.</param>
		/// <param name="oSourceRect">Where the texture is in the surface. IF Empty then the real size of the sprite is used.</param>
		/// <param name="oTargetRect">Where to draw exactly on the 2D surface. To ignore X Y just specify the width and height.</param>
		/// <param name="oClippingRegion">Tells what region of real world pixels get drawn.</param>
		/// <param name="bUseClipRegion">If this is false then the clip region will be ignored.</param>
		/// <param name="vRotateAround">What point to Rotate around in the target rectangle coordinates.</param>
		/// <param name="nAngle">Angle in Radians from center of rectangle to rotate.</param>
		/// <param name="nPercentTransparent">How Transparent? 0 (Solid) to 1 (Clear). Should be 0 to 1.</param>
		/// <param name="bRelativeToUpperLeftCorner">If false this will take into account the view (AKA Scrolling), It will also take care of Alpha</param>
		/// <param name="nColorARGB">The color associated with each pixel 4 bytes, one for ( 0-255 value ) alpha, red, green, and blue.</param>
		private void RenderTexture2D( string sTextureKey, Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oClippingRegion, bool bUseClipRegion, 
			Vector2 vRotateAround, double nAngle, double nPercentTransparent, bool bRelativeToUpperLeftCorner, int nColorARGB )
		{
			// Use this to abort rendering logic.
			bool					 bOkToRender = true;
			// Some image coordinates on the screen are with reference to the middle of the sprite. This is used when angles are applied.
			Vector2					 vTargetSize, vTargetPos, vSourceSize, vSourcePos;
			// Target Rectangle
			Rectangle				 oTargetRectNew,oSourceRectNew;
			// For blending colors
			ColorValue				 oColor;
			// Texture reference
			LoadedTexture			 oLoadedTexture = null;
			// These values are used to calc rotation.
			double					nOriginalAngle, nRotationAngle;
			double					nCenterRadius;
			double					nNewCenterX, nNewCenterY;
			double					nNewLeftCornerX, nNewLeftCornerY;
			// Clip Region Calculation funciton stuff.
			float					nClipRegion_PercentageOffset;
			float					nClipRegion_Offset;
			float					nPixelsToClip;
			int						nAlpha;
		
			// Every draw, clipped or not, looks the texture up by key in the shared resource
			// manager. The key must already be loaded there.
			oLoadedTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sTextureKey );

			// Determine source and target sizes.
			if( oSourceRect == Rectangle.Empty ) 
			{
				vSourcePos   = new Vector2( oLoadedTexture.m_nRealPicLeft, oLoadedTexture.m_nRealPicTop );
				vSourceSize  = new Vector2( oLoadedTexture.Size.X, oLoadedTexture.Size.Y );
			} 
			else
			{
				vSourcePos  = new Vector2( oSourceRect.X, oSourceRect.Y );
				vSourceSize = new Vector2( oSourceRect.Width, oSourceRect.Height );
			}
			if( oTargetRect == Rectangle.Empty )
			{
				vTargetPos   = new Vector2( oLoadedTexture.m_nRealPicLeft, oLoadedTexture.m_nRealPicTop );
				vTargetSize  = new Vector2( oLoadedTexture.Size.X, oLoadedTexture.Size.Y );
			}
			else
			{
				vTargetPos  = new Vector2( oTargetRect.X, oTargetRect.Y );
				vTargetSize = new Vector2( oTargetRect.Width, oTargetRect.Height ); 
			}

			// Make sure if it's an image that exists but we don't have a target size of some type, then the size of the texture controls the size of the rendered image.
			if( vTargetSize.X == 0f && vTargetSize.Y == 0f )
			{
				vTargetSize = vSourceSize;
			}
        
			// Adjust to world coordinates.
			if( bRelativeToUpperLeftCorner == false ) 
			{
				vTargetPos -= m_o2DWorldViewUpperLeft;
			}
       
			// Color and Alpha Blending.
			if( nPercentTransparent != 0 ) 
			{
				oColor = ColorValue.FromArgb(nColorARGB);
				oColor.Alpha = 1-((float)nPercentTransparent);
				nAlpha = oColor.ToArgb();
			} 
			else 
			{
				nAlpha = nColorARGB;
			}

			// If there is a clipping region then perform the rendering functions.
			if( bUseClipRegion && oClippingRegion != Rectangle.Empty ) 
			{

				// Clip left side?
				if( vTargetPos.X < oClippingRegion.X ) 
				{
					// Clipping shrinks the source by the same fraction the target loses, so the
					// visible part keeps its scale. Example: target X 90, width 40, clip X 100
					// gives offset 10, fraction 0.25, and a 64 pixel wide source loses 16 pixels.
					nClipRegion_Offset = oClippingRegion.X - vTargetPos.X;
					nClipRegion_PercentageOffset = nClipRegion_Offset / vTargetSize.X;
					nPixelsToClip = (int)(vSourceSize.X*nClipRegion_PercentageOffset);
					// A fraction above 1 means the sprite lies wholly outside this edge, so
					// nothing is drawn. Fractions are measured against the size left after earlier
					// edges were clipped.
					if( nClipRegion_PercentageOffset > 1.0f ) 
					{
						bOkToRender = false;
					} 
					else 
					{
						vSourcePos.X = vSourcePos.X + nPixelsToClip;
						vSourceSize.X = vSourceSize.X - nPixelsToClip;
						vTargetSize.X = vTargetSize.X - nClipRegion_Offset;
						vTargetPos.X = oClippingRegion.X;
					}
				}

				// Clip right side?
				if(vTargetPos.X + vTargetSize.X > oClippingRegion.Right ) 
				{
					// The right edge is tested against the size already reduced by the left clip,
					// so the order of the edge tests matters.
					nClipRegion_Offset = vTargetPos.X + vTargetSize.X - oClippingRegion.Right;
					nClipRegion_PercentageOffset = nClipRegion_Offset / vTargetSize.X;
					nPixelsToClip = (int)(vSourceSize.X*nClipRegion_PercentageOffset);
					
					if( nClipRegion_PercentageOffset > 1.0f ) 
					{
						bOkToRender = false;
					} 
					else 
					{
						vSourceSize.X = vSourceSize.X - nPixelsToClip;
						vTargetSize.X = vTargetSize.X - nClipRegion_Offset;
					}
				}

				// Top side?
				if( vTargetPos.Y < oClippingRegion.Y ) 
				{
					nClipRegion_Offset = oClippingRegion.Y - vTargetPos.Y;
					nClipRegion_PercentageOffset = nClipRegion_Offset / vTargetSize.Y;
					nPixelsToClip = (int)(vSourceSize.Y*nClipRegion_PercentageOffset);
					if( nClipRegion_PercentageOffset > 1.0f ) 
					{
						bOkToRender = false;
					} 
					else 
					{
						vSourcePos.Y = vSourcePos.Y + nPixelsToClip;
						vSourceSize.Y = vSourceSize.Y - nPixelsToClip;
						vTargetSize.Y = vTargetSize.Y - nClipRegion_Offset;
						vTargetPos.Y = oClippingRegion.Y;
					}
				}

				// Bottom side?
				if( vTargetPos.Y + vTargetSize.Y > oClippingRegion.Bottom ) 
				{
					nClipRegion_Offset = vTargetPos.Y + vTargetSize.Y - oClippingRegion.Bottom;
					nClipRegion_PercentageOffset = nClipRegion_Offset / vTargetSize.Y;
					nPixelsToClip = (int)(vSourceSize.Y*nClipRegion_PercentageOffset);

					if( nClipRegion_PercentageOffset > 1.0f ) 
					{
						bOkToRender = false;
					} 
					else 
					{
						vSourceSize.Y = vSourceSize.Y - nPixelsToClip;
						vTargetSize.Y = vTargetSize.Y - nClipRegion_Offset;
					}
				}
			}

			// Render Polygon
			if( vTargetPos.X + vTargetSize.X > 0 ) 
			{
				if( vTargetPos.X - vTargetSize.X < (float)(m_oDirect3DDevice.Viewport.Width) &&
					vTargetPos.Y + vTargetSize.Y > 0 ) 
				{
					if( vTargetPos.Y - vTargetSize.Y < (float)(m_oDirect3DDevice.Viewport.Height) ) 
					{
						if( bOkToRender )
						{
							oTargetRectNew = new Rectangle( (int)vTargetPos.X, (int)vTargetPos.Y, (int)vTargetSize.X, (int)vTargetSize.Y );
							// The scale factors are cached per size pair and recomputed only when
							// a source or target width or height changes. Example: source 32x32
							// drawn into 64x16 gives X scale 2.0 and Y scale 0.5. A zero source
							// width or height makes the division yield infinity or NaN.
							oSourceRectNew = new Rectangle( (int)vSourcePos.X, (int)vSourcePos.Y, (int)vSourceSize.X, (int)vSourceSize.Y );
							// The counter grows once for each sprite actually drawn. Callers reset
							// it through the PolygonsRendered setter.
							PolygonsRendered++;

							if( m_n2DSpriteScalingPreCalculation_CalcSrcWidth != (int)oSourceRectNew.Width
								|| m_n2DSpriteScalingPreCalculation_CalcSrcHeight != (int)oSourceRectNew.Height 
								|| m_n2DSpriteScalingPreCalculation_CalcTrgWidth != (int)oTargetRectNew.Width
								|| m_n2DSpriteScalingPreCalculation_CalcTrgHeight != (int)oTargetRectNew.Height )
							{
								m_n2DSpriteScalingPreCalculation_CalcSrcWidth = (int)oSourceRectNew.Width;
								m_n2DSpriteScalingPreCalculation_CalcSrcHeight= (int)oSourceRectNew.Height;
								m_n2DSpriteScalingPreCalculation_CalcTrgWidth = (int)oTargetRectNew.Width;
								m_n2DSpriteScalingPreCalculation_CalcTrgHeight= (int)oTargetRectNew.Height;
								m_n2DSpriteScalingPreCalculation_X    = oTargetRectNew.Width/(double)oSourceRectNew.Width;
								m_n2DSpriteScalingPreCalculation_Y    = oTargetRectNew.Height/(double)oSourceRectNew.Height;
							}

							m_oSpriteEngine.Transform = Matrix.Scaling( (float)m_n2DSpriteScalingPreCalculation_X, (float)m_n2DSpriteScalingPreCalculation_Y, 1.0f ) *
								Matrix.RotationZ( (float)nAngle );
							
							// The sprite transform scales and rotates around the sprite origin, so
							// the wanted screen position is pushed through the inverse matrix
							// first. Drawing then maps it back to the requested target position.
							Matrix oDirectXMatrix = Matrix.Invert( m_oSpriteEngine.Transform );

							Vector3 vTemp = new Vector3( vTargetPos.X, vTargetPos.Y, 0 );

							// This is a bit tricky, I need to figure out how to rotate around in DirectX
							// so I tried this. First it calculates the angle of the render target
							// position. Then the Center Point I am rotating around transforms and rotates
							// that angle. Then it offsets by how much I want to move the upper left
							// corner by. You can see this in action by rotating around the lower
							// right corner in a loop and watch the angle > 0.
							if( nAngle != 0 ) 
							{
								// When rotating, the upper left corner is moved so the pivot given
								// in target coordinates keeps its place. Example: pivot (10,0) and
								// angle pi/2 give a corner offset of (10-0, 0-10) = (10,-10).
								nOriginalAngle = DSMath.CalculateRadAngle(0,0,vRotateAround.X,vRotateAround.Y);
								nRotationAngle = nOriginalAngle + nAngle;
								nCenterRadius = DSMath.Distance(0,0, vRotateAround.X, vRotateAround.Y);

								nNewCenterX = vRotateAround.X;
								nNewCenterY = vRotateAround.Y;
								
								nNewLeftCornerX = System.Math.Cos(nRotationAngle) * nCenterRadius;
								nNewLeftCornerY = System.Math.Sin(nRotationAngle) * nCenterRadius;

								vTemp = new Vector3((float)(vTargetPos.X + (nNewCenterX-nNewLeftCornerX)), (float)(vTargetPos.Y + (nNewCenterY-nNewLeftCornerY)), 0);
							}
							else 
							{
								vTemp = new Vector3(vTargetPos.X, vTargetPos.Y, 0);
							}

							// Transform it.
							Vector3 vNewCoords = Vector3.TransformCoordinate(vTemp, oDirectXMatrix );

							// Render
							m_oSpriteEngine.Draw( oLoadedTexture.oTexture, oSourceRectNew, Vector3.Empty, vNewCoords, nAlpha );

							// Reset Transforms
							m_oSpriteEngine.Transform = Matrix.Identity;
						}
					}
				}
			}
		}

		#endregion
		#region 2D Line Draw Functions

		public void RenderLine2D( Vector2[] oaLinePoints, Color oLineColor ) 
		{
			Material oNewMaterial;
			Material oCurrentMaterial;
			// Vertex Variables
			CustomVertex.PositionColored[] oVertex;
			// Check numbers
			int nNumberOfPoints = 0;

			try 
			{
				// Store the Current Material.
				oCurrentMaterial = new Material();
				oCurrentMaterial.Diffuse = oLineColor;
				oCurrentMaterial.Ambient = oLineColor;
				oCurrentMaterial.Emissive = oLineColor;

				// Set to Square Material.
				oNewMaterial = new Material();
				oNewMaterial.Diffuse  = Color.White;
				oNewMaterial.Ambient  = Color.White;
				m_oDirect3DDevice.Material = oNewMaterial;

				// We'll use an X FVF format.
				m_oDirect3DDevice.VertexFormat = CustomVertex.PositionColored.Format;
				
				nNumberOfPoints = oaLinePoints.GetLength(0);

				oVertex = new CustomVertex.PositionColored[nNumberOfPoints];

				for( int i=0; i<nNumberOfPoints; i++) 
				{
					oVertex[i] = new CustomVertex.PositionColored();
					// Points are mapped from pixels into the -1..1 range centered on the screen.
					// Example: x 200 on an 800 wide screen gives (200-400)/400 = -0.5. The
					// division is integer, so an odd width loses half a pixel.
					oVertex[i].X      = (float)((float)oaLinePoints[i].X - ScreenWidth/2 ) / (ScreenWidth/2); 
					oVertex[i].Y      = (float)((float)oaLinePoints[i].Y - ScreenHeight/2 ) / (ScreenHeight/2); 
					oVertex[i].Z      = 0.0f;
					oVertex[i].Color  = oLineColor.ToArgb();
				}

				// Way to cool DirectX Built in primitives rendering rox0rz!
				m_oDirect3DDevice.DrawUserPrimitives( PrimitiveType.LineStrip, nNumberOfPoints-1, oVertex );

				// Reset to Current Material.
				m_oDirect3DDevice.Material = oCurrentMaterial;
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.DXGraphcisWrapper.RenderLine Failed.", eX );
			}
		}

		public void RenderRect2D( Rectangle oTargetRect, int nColorARGB ) 
		{
			this.RenderRect2D( oTargetRect, nColorARGB, 0 );
		}

		public void RenderRect2D( Rectangle oTargetRect, int nColorARGB, double nPercentTransparent )
		{
			// Render Square, no texture first.
			this.RenderTexture2D( "System_NoTexture", Rectangle.Empty, oTargetRect, new Vector2(0,0), 0, nPercentTransparent, true, nColorARGB );
		}

		#endregion
		#region Beveled Borders Render

		public void RenderBorder( Rectangle oBorderPos, string sGOBBorderKey )
		{
			DSGobTable oGobTable = null;
			Rectangle  oFillAreaRect = Rectangle.Empty;

			oGobTable = DSResourceManager.GetGlobalInstance().GetGobTable( sGOBBorderKey );
			if( oGobTable != null )
			{
				oFillAreaRect = new Rectangle( (int)(oBorderPos.X +oGobTable.BorderFillDiffPoint_Left),
											   (int)(oBorderPos.Y +oGobTable.BorderFillDiffPoint_Top),
											   (int)(oBorderPos.Width - oGobTable.BorderFillDiffPoint_Left - oGobTable.BorderFillDiffPoint_Right),
											   (int)(oBorderPos.Height - oGobTable.BorderFillDiffPoint_Top - oGobTable.BorderFillDiffPoint_Bottom) );

				
				// Draw the background of the border.
				if( oGobTable.BorderFillType == enumBorderFillType.Graphic ) 
				{
					RenderTexture2D( oGobTable.BorderFillGraphicKey, Rectangle.Empty, oFillAreaRect, Vector2.Empty, 0, 0, false, Color.White.ToArgb() );
				}
				else if( oGobTable.BorderFillType == enumBorderFillType.Color ) 
				{
					RenderRect2D( oFillAreaRect, oGobTable.BorderFillColor ); 
				}

				// Draw the border.
				oFillAreaRect = new Rectangle( oBorderPos.X, oBorderPos.Y, oBorderPos.Width, oBorderPos.Height );

				// The background is drawn first and the border after it, so the frame lies on top
				// of the fill.
				RenderBorder( oFillAreaRect, 
							  oGobTable.BorderGraphicKey[0],
							  oGobTable.BorderGraphicKey[1],
							  oGobTable.BorderGraphicKey[2],
							  oGobTable.BorderGraphicKey[3],
							  oGobTable.BorderGraphicKey[4],
							  oGobTable.BorderGraphicKey[5],
							  oGobTable.BorderGraphicKey[6],
							  oGobTable.BorderGraphicKey[7]
							 );
			}
			else 
			{
				// An unknown border key is reported as an error instead of drawing nothing.
				throw new Exception( "Unable to find border <"+ sGOBBorderKey +"> in the Gob files loaded." );
			}
		}

		public void RenderBorder( Rectangle oBorderPos, string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight,
								  string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight,
								  string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight )
		{
			this.RenderBorder( oBorderPos, sGraphicKey_UpperLeft, sGraphicKey_UpperMiddle, sGraphicKey_UpperRight, sGraphicKey_MiddleLeft, 
				              sGraphicKey_MiddleRight, sGraphicKey_LowerLeft, sGraphicKey_LowerMiddle, sGraphicKey_LowerRight, true );
		}

		public void RenderBorder( Rectangle oBorderPos, string sGraphicKey_UpperLeft, string sGraphicKey_UpperMiddle, string sGraphicKey_UpperRight,
								  string sGraphicKey_MiddleLeft, string sGraphicKey_MiddleRight,
								  string sGraphicKey_LowerLeft, string sGraphicKey_LowerMiddle, string sGraphicKey_LowerRight, bool bResizeIfTargetIsToSmall )
		{
			LoadedTexture oUpperMiddle = null;
			LoadedTexture oUpperLeft   = null;
			LoadedTexture oUpperRight  = null;
			LoadedTexture oLowerLeft   = null;
			LoadedTexture oLowerRight  = null;
			LoadedTexture oLowerMiddle = null;
			LoadedTexture oMiddleLeft  = null;
			LoadedTexture oMiddleRight = null;
			Rectangle     oRenderArea;
			int nX1=0,nX2=0,nY1=0,nY2=0,nW=0,nH=0;
			bool bConstrainWidth  = false;
			bool bConstrainHeight = false;

			// Use point filtering for magnification while the border is rendered.
			m_oDirect3DDevice.SetSamplerState( 0, SamplerStageStates.MagFilter, 1 );

			oUpperMiddle  = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_UpperMiddle );
			oUpperRight   = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_UpperRight );
			oUpperLeft    = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_UpperLeft );
			oLowerRight   = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_LowerRight );
			oLowerLeft    = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_LowerLeft );
			oLowerMiddle  = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_LowerMiddle );
			oMiddleLeft   = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_MiddleLeft );
			oMiddleRight  = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey_MiddleRight );

			// Manage the rectangle.
			bConstrainWidth  = false;
			bConstrainHeight = false;
			// Corners that do not fit are shrunk in proportion to their natural sizes. Example: a
			// 30 pixel wide border with 16 and 16 pixel corners gives each corner 15 pixels.
			if( oBorderPos.Width < oUpperLeft.Size.X+oUpperRight.Size.X )
			{
				nW = (int)((int)oBorderPos.Width * ((double)oUpperLeft.Size.X/((double)oUpperLeft.Size.X+(double)oUpperRight.Size.X)));
				bConstrainWidth = true;
			}
			if( oBorderPos.Height < oUpperLeft.Size.Y+oLowerLeft.Size.Y )
			{
				nH = (int)((int)oBorderPos.Height * ((double)oUpperLeft.Size.Y/((double)oUpperLeft.Size.Y+(double)oLowerLeft.Size.Y)));
				bConstrainHeight = true;
			}

			oRenderArea = new Rectangle( oBorderPos.X, oBorderPos.Y, (int)oUpperLeft.Size.X, (int)oUpperLeft.Size.Y );
			if( bConstrainWidth ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Width    = nW;
				}
			}
			if( bConstrainHeight ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Height   = nH;
				}
			}
			RenderTexture2D( sGraphicKey_UpperLeft, Rectangle.Empty, oRenderArea, new Vector2(0,0), 0, 0, false, Color.White.ToArgb() );

			// Manage the rectangle.
			bConstrainWidth  = false;
			bConstrainHeight = false;
			if( oBorderPos.Width < oUpperLeft.Size.X+oUpperRight.Size.X )
			{
				nW = (int)((int)oBorderPos.Width * (double)(oUpperLeft.Size.X/((double)oUpperLeft.Size.X+(double)oUpperRight.Size.X)));
				bConstrainWidth = true;
			}
			if( oBorderPos.Height < oUpperRight.Size.Y+oLowerRight.Size.Y )
			{
				nH = (int)((int)oBorderPos.Height * (double)(oUpperRight.Size.Y/((double)oUpperRight.Size.Y+(double)oLowerRight.Size.Y)));
				bConstrainHeight = true;
			}

			oRenderArea = new Rectangle( (int)(oBorderPos.Right - oUpperRight.Size.X), oBorderPos.Y, (int)oUpperRight.Size.X, (int)oUpperRight.Size.Y ); 
			if( bConstrainWidth ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					// A shrunk right corner starts where the left one ends and fills to the right
					// edge, so the two cover the whole width with no gap.
					oRenderArea.X     = oBorderPos.Location.X+nW;
					oRenderArea.Width = oBorderPos.Right-oRenderArea.X;
				}
			}
			if( bConstrainHeight ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Height = nH;
				}
			}
			// The remaining corners are clipped to the border rectangle, so they cannot draw
			// outside it when the target is small.
			RenderTexture2D( sGraphicKey_UpperRight, Rectangle.Empty, oRenderArea, oBorderPos, new Vector2(0,0), 0, 0, false, Color.White.ToArgb() );

			// Manage the rectangle.
			bConstrainWidth  = false;
			bConstrainHeight = false;
			if( oBorderPos.Width < oLowerLeft.Size.X+oLowerRight.Size.X )
			{
				nW = (int)((double)oBorderPos.Width * (double)(oLowerLeft.Size.X/((double)oLowerLeft.Size.X+(double)oLowerRight.Size.X)));
				bConstrainWidth = true;
			}
			if( oBorderPos.Height < oLowerLeft.Size.Y+oUpperLeft.Size.Y )
			{
				nH = (int)((double)oBorderPos.Height * (double)(oLowerLeft.Size.Y/((double)oLowerLeft.Size.Y+(double)oUpperLeft.Size.Y)));
				bConstrainHeight = true;
			}
		    
			oRenderArea = new Rectangle( oBorderPos.X, (int)(oBorderPos.Bottom - oLowerLeft.Size.Y), (int)oLowerLeft.Size.X, (int)oLowerLeft.Size.Y );
			if( bConstrainWidth ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Width    = nW;
				}
			}
			if( bConstrainHeight ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Y        = oBorderPos.Y+nH;
					oRenderArea.Height   = oBorderPos.Bottom-oRenderArea.Y;
				}
			}
			RenderTexture2D( sGraphicKey_LowerLeft, Rectangle.Empty, oRenderArea, oBorderPos, new Vector2(0,0), 0, 0, false, Color.White.ToArgb() );

			// Manage the rectangle.
			bConstrainWidth  = false;
			bConstrainHeight = false;
			if( oBorderPos.Width < oLowerLeft.Size.X+oLowerRight.Size.X )
			{
				nW = (int)(oBorderPos.Width * ((double)oLowerLeft.Size.X/(double)(oLowerLeft.Size.X+oLowerRight.Size.X)));
				bConstrainWidth = true;
			}
			if( oBorderPos.Height < oLowerLeft.Size.Y+oUpperLeft.Size.Y )
			{
				nH = (int)(oBorderPos.Height * ((double)oUpperRight.Size.Y/(double)(oLowerRight.Size.Y+oUpperRight.Size.Y)));
				bConstrainHeight = true;
			}
			
			oRenderArea = new Rectangle( (int)(oBorderPos.Right-oLowerRight.Size.X), (int)(oBorderPos.Bottom-oLowerRight.Size.Y), (int)oLowerRight.Size.X, (int)oLowerRight.Size.Y );
			if( bConstrainWidth ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.X     = oBorderPos.X+nW;
					oRenderArea.Width = oBorderPos.Right-oRenderArea.X;
				}
			}
			if( bConstrainHeight ) 
			{
				if( bResizeIfTargetIsToSmall )
				{
					oRenderArea.Y        = oBorderPos.Y+nH;
					oRenderArea.Height   = oBorderPos.Bottom-oRenderArea.Y;
				}
			}

			RenderTexture2D( sGraphicKey_LowerRight, Rectangle.Empty, oRenderArea, oBorderPos, new Vector2(0,0), 0, 0, false, Color.White.ToArgb() );
			
			// Upper Middle Tile
			nX1 = (int)(oBorderPos.X + oUpperLeft.Size.X);     nY1 = oBorderPos.Y;
			nX2 = (int)(oBorderPos.Right - oUpperRight.Size.X); nY2 = (int)(oBorderPos.Y  + oUpperMiddle.Size.Y);
			oRenderArea = new Rectangle( nX1, nY1, nX2-nX1, nY2-nY1 );
			this.Tile( oRenderArea, sGraphicKey_UpperMiddle );

			// Lower Middle Tile
			nX1 = (int)(oBorderPos.X + oLowerLeft.Size.X);      nY1 = (int)(oBorderPos.Bottom - oLowerMiddle.Size.Y);
			nX2 = (int)(oBorderPos.Right - oLowerRight.Size.X); nY2 = oBorderPos.Bottom;
			oRenderArea = new Rectangle( nX1, nY1, nX2-nX1, nY2-nY1 );
			this.Tile( oRenderArea, sGraphicKey_LowerMiddle );

			// Middle Left Tile
			nX1 = oBorderPos.X;                               nY1 = (int)(oBorderPos.Y + oUpperLeft.Size.Y);
			nX2 = (int)(oBorderPos.X + oMiddleLeft.Size.X);   nY2 = (int)(oBorderPos.Y + oBorderPos.Height - oLowerLeft.Size.Y);
			oRenderArea = new Rectangle( nX1, nY1, nX2-nX1, nY2-nY1 );
			this.Tile( oRenderArea, sGraphicKey_MiddleLeft );

			// Middle Right Tile
			nX1 = (int)(oBorderPos.X + oBorderPos.Width - oMiddleRight.Size.X); nY1 = (int)(oBorderPos.Y + oUpperRight.Size.Y); 
			nX2 = oBorderPos.X + oBorderPos.Width;                              nY2 = (int)(oBorderPos.Y + oBorderPos.Height - oLowerRight.Size.Y);
			oRenderArea = new Rectangle( nX1, nY1, nX2-nX1, nY2-nY1 );
			this.Tile( oRenderArea, sGraphicKey_MiddleRight );

			// Restore linear filtering for magnification.
			m_oDirect3DDevice.SetSamplerState( 0, SamplerStageStates.MagFilter, 2 );
		}

		#endregion
		#region Tile Render

		/// <summary>
		/// Tiles a graphic to a render area.
		/// </summary>
		/// <param name="oFillAreaRect">Area to fill.</param>
		/// <param name="sGraphicKey">Graphic to fill with.</param>
		public void Tile( Rectangle oFillAreaRect, string sGraphicKey ) 
		{
			this.Tile( Rectangle.Empty, oFillAreaRect, Rectangle.Empty, sGraphicKey, Color.White.ToArgb() );
		}

		/// <summary>
		/// Tiles a graphics to a render area.
		/// </summary>
		/// <param name="oSourceRect">Part of the graphic to render.</param>
		/// <param name="oFillAreaRect">Area to fill.</param>
		/// <param name="oClipRegion">Part of the fill area to actually render. Good for rendering this function in a tooltip area. Put coords for tooltip area here.</param>
		/// <param name="sGraphicKey">Graphic to fill with.</param>
		/// <param name="nColor">What color to blend the image in with. Good for buttons. White leaves color the same.</param>
		public void Tile( Rectangle oSourceRect, Rectangle oFillAreaRect, Rectangle oClipRegion, string sGraphicKey, int nColor ) 
		{
			this.Tile( oSourceRect, Rectangle.Empty, oFillAreaRect, oClipRegion, sGraphicKey, nColor );
		}

		/// <summary>
		/// Tiles a graphics to a render area.
		/// </summary>
		/// <param name="oSourceRect">Part of the graphic to render.</param>
		/// <param name="oTargetRect">Size of the graphic each time it is tiled.</param>
		/// <param name="oFillAreaRect">Area to fill.</param>
		/// <param name="oClipRegion">Part of the fill area to actually render. Good for rendering this function in a tooltip area. Put coords for tooltip area here.</param>
		/// <param name="sGraphicKey">Graphic to fill with.</param>
		/// <param name="nColor">What color to blend the image in with. Good for buttons. White leaves color the same.</param>
		public void Tile( Rectangle oSourceRect, Rectangle oTargetRect, Rectangle oFillAreaRect, Rectangle oClipRegion, string sGraphicKey, int nColor ) 
		{
			int n_X = 0;
			int n_Y = 0;
			Rectangle oTargetRectActual = Rectangle.Empty;
			Rectangle oClipRegionActual = Rectangle.Empty;

			LoadedTexture oLoadedTexture = null;
			oLoadedTexture  = DSResourceManager.GetGlobalInstance().GetLoadedTexture( sGraphicKey );

			
			n_X = oFillAreaRect.X;
			n_Y = oFillAreaRect.Y;

			// Set the default clipping area if needed.
			if( oClipRegion != Rectangle.Empty )
			{
				oClipRegionActual = oClipRegion;
			}
			else
			{
				oClipRegionActual = oFillAreaRect;
			}

			// Tiles go row by row from the fill area's upper left. The last tile in a row or
			// column may reach past the fill area and is cut by the clip region. A texture with
			// zero width or height stops the loop from ever advancing.
			while( n_Y < oFillAreaRect.Bottom ) 
			{
				if( oTargetRect == Rectangle.Empty ) 
				{
					oTargetRectActual = new Rectangle( n_X, n_Y, (int)oLoadedTexture.Size.X, (int)oLoadedTexture.Size.Y );
				} 
				else
				{
					oTargetRectActual = new Rectangle( n_X, n_Y, oTargetRect.Width, oTargetRect.Height );
				}
				this.RenderTexture2D( sGraphicKey, oSourceRect, oTargetRectActual, oClipRegionActual, new Vector2(0,0), 0, 0, false, nColor );

				// Calculate next row.
				n_X += oTargetRectActual.Width;
				// A new row starts once the next X reaches the right edge.
				if( n_X >= oFillAreaRect.Right ) 
				{
					n_X = oFillAreaRect.X;
					n_Y += oTargetRectActual.Height;
				}
			}
		}

		#endregion
		#region 2D World Positioning

		public void Set2DWorldViewArea( Vector2 oPointOfWorldAtCenterOfScreen )
		{
			try
			{
				// Backup View Rect coords.
				m_o2DWorldViewUpperLeft = new Vector2( oPointOfWorldAtCenterOfScreen.X - (m_oDirect3DDevice.Viewport.Width/2),
					oPointOfWorldAtCenterOfScreen.Y - (m_oDirect3DDevice.Viewport.Height/2) );
			}
			catch( Exception eX )
			{
				throw new Exception( "IxtaLia.GameEngine.Set2DWorldViewArea Failed.", eX );
			}
		}

		#endregion
		#region Text Rendering

		public void RenderText( double nX, double nY, Color cColor, string sText ) 
		{
			m_oFontArial.DrawText( m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY),0,0), DrawTextFormat.NoClip, cColor.ToArgb() );
		}

		public void RenderText( double nX, double nY, Color cColor, string sText, Rectangle oClipRegion ) 
		{
			// Rough visibility test using the fixed 8x17 average character size. Text that
			// overlaps the clip region at all is drawn in full, without clipping.
			if( oClipRegion == Rectangle.Empty || 
				nX < oClipRegion.Right  && 
				nX + (sText.Length * m_oFontSize.X) > oClipRegion.Left && 
				nY < oClipRegion.Bottom && 
				nY + m_oFontSize.Y > oClipRegion.Top )
			{
				m_oFontArial.DrawText( m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY),0,0), DrawTextFormat.NoClip, cColor.ToArgb() );
			}
		}

        public void RenderText( string text, double nX, double nY, double nWidth, double nHeight, bool shadow,
		                        BlendColor oFontColor, DrawTextFormat oTextFormat )
        {
			// Create a Rect and call the next function.
			Rectangle rect = new Rectangle((int)nX, (int)nY, (int)nWidth, (int)nHeight);
			this.RenderText( text, rect, shadow, oFontColor, oTextFormat );
        }

		public void RenderText( string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat )
		{
			this.RenderText( text, rect, false, oFontColor, oTextFormat );
		}

		public void RenderText( string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat ) 
		{
            this.RenderText(text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
		}

        public void RenderText(string text, Rectangle rect, Rectangle oClipRegion, bool shadow, 
			BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            this.RenderText(m_oFontArial, text, rect, oClipRegion, shadow, oFontColor, oTextFormat);
        }

        private Microsoft.DirectX.Direct3D.Font GetFont(System.Drawing.Font oFont)
        {
            Microsoft.DirectX.Direct3D.Font oRetVal = null;
            string sFontID = "";
            if (oFont == null)
            {
                oRetVal = m_oFontArial;
            }
            else
            {
                // Fonts are cached in the resource manager under the font's string form, so equal
                // fonts share one device font. Null uses the default font.
                sFontID = oFont.ToString();
                oRetVal = DSResourceManager.GetGlobalInstance().GetFont(sFontID);
                if (oRetVal == null)
                {
                    oRetVal = new Microsoft.DirectX.Direct3D.Font(Direct3DDevice, oFont);
                    DSResourceManager.GetGlobalInstance().AddFont(sFontID, oRetVal);
                }
            }
            return oRetVal;
        }

        public void RenderText(System.Drawing.Font oFont, double nX, double nY, Color cColor, string sText)
        {

            RenderText(GetFont(oFont), nX, nY, cColor, sText);
        }

        public void RenderText(System.Drawing.Font oFont, double nX, double nY, Color cColor, string sText, Rectangle oClipRegion)
        {
            RenderText(GetFont(oFont), nX, nY, cColor, sText, oClipRegion);
        }

        public void RenderText(System.Drawing.Font oFont, string text, double nX, double nY, double nWidth, double nHeight, bool shadow,
                                BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            RenderText(GetFont(oFont), text, nX, nY, nWidth, nHeight, shadow, oFontColor, oTextFormat);
        }

        public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            RenderText(GetFont(oFont), text, rect, false, oFontColor, oTextFormat);
        }

        public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            this.RenderText(GetFont(oFont), text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
        }

        public void RenderText(System.Drawing.Font oFont, string text, Rectangle rect, Rectangle oClipRegion, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            this.RenderText(GetFont(oFont), text, rect, oClipRegion, shadow, oFontColor, oTextFormat);
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, double nX, double nY, Color cColor, string sText)
        {
            oFont.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, double nX, double nY, Color cColor, string sText, Rectangle oClipRegion)
        {
            if (oClipRegion == Rectangle.Empty ||
                nX < oClipRegion.Right &&
                nX + (sText.Length * m_oFontSize.X) > oClipRegion.Left &&
                nY < oClipRegion.Bottom &&
                nY + m_oFontSize.Y > oClipRegion.Top)
            {
                oFont.DrawText(m_oSpriteEngine, sText, new Rectangle(Convert.ToInt32(nX), Convert.ToInt32(nY), 0, 0), DrawTextFormat.NoClip, cColor.ToArgb());
            }
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, double nX, double nY, double nWidth, double nHeight, bool shadow,
                                BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            // Create a Rect and call the next function.
            Rectangle rect = new Rectangle((int)nX, (int)nY, (int)nWidth, (int)nHeight);
            this.RenderText(oFont, text, rect, shadow, oFontColor, oTextFormat);
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            this.RenderText(oFont, text, rect, false, oFontColor, oTextFormat);
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            this.RenderText(oFont, text, rect, Rectangle.Empty, shadow, oFontColor, oTextFormat);
        }

        public void RenderText(Microsoft.DirectX.Direct3D.Font oFont, string text, Rectangle rect, Rectangle oClipRegion, bool shadow, BlendColor oFontColor, DrawTextFormat oTextFormat)
        {
            Rectangle rectShadow;
            // A fully transparent color draws nothing, shadow included.
            if (oFontColor.Current.Alpha == 0.0f)
            {
                return;
            }

            if (oClipRegion == Rectangle.Empty || 
				rect.Left < oClipRegion.Right && rect.Right > oClipRegion.Left &&
				rect.Top  < oClipRegion.Bottom && rect.Bottom > oClipRegion.Top) 
			{

				if (shadow)
				{
                    // The shadow is the same text in black, offset by one pixel right and down,
                    // drawn first so the real text lies over it.
                    rectShadow = rect;
                    rectShadow.Offset(1, 1);
                    oFont.DrawText(m_oSpriteEngine, text, rectShadow, oTextFormat, Color.Black.ToArgb());
				}
                oFont.DrawText(m_oSpriteEngine, text, rect, oTextFormat, oFontColor.Current.ToArgb());
			}
		}

		#endregion

		#region Public Properties

		public Device Direct3DDevice 
		{
			get { return m_oDirect3DDevice; }
		}
		
		public Control Form 
		{
			get { return m_oWinForm; }
		}
	
		public Form TopmostForm 
		{
			get 
			{
				Control oParentForm = this.Form;
				// Look for the form control's re-direct.
				if( m_oTopmostForm == null ) 
				{
					// Find me the most topmost form.
					if( this.Form.Parent != null )
					{
						oParentForm = this.Form.Parent;
						// The parent chain is walked until a control is a Form of any derived type
						// or derives directly from DSWinForm. A chain without one reaches a null
						// parent and the loop then throws.
						while( !(oParentForm is System.Windows.Forms.Form) && oParentForm.GetType().BaseType != typeof(IxtaLia.DSWinForm)  )
						{
							oParentForm = oParentForm.Parent;
						}
					}
					else if( oParentForm.GetType().BaseType     != typeof(System.Windows.Forms.Form) 
						  && oParentForm.GetType().BaseType.BaseType != typeof(System.Windows.Forms.Form) )
					{
						oParentForm = null;
					}
					// The result is cached on the first call, so later changes to the parent chain
					// are not seen.
					m_oTopmostForm = oParentForm as Form;
				}
				return m_oTopmostForm;
			}
		}

		public Vector2 WorldViewUpperLeft 
		{
			get { return m_o2DWorldViewUpperLeft; }
			set { m_o2DWorldViewUpperLeft = value; }
		}

		public Vector2 FontSize 
		{
			get { return m_oFontSize; }
		}

		public Microsoft.DirectX.Direct3D.Font FontArial 
		{
			get { return m_oFontArial; }
		}

		public Microsoft.DirectX.Direct3D.Sprite SpriteEngine 
		{
			get { return m_oSpriteEngine; }
		}

		public bool HasFocus 
		{
			get { return m_bHasFocus; }
			set { m_bHasFocus = value; }
		}
		
		public long PolygonsRendered 
		{
			get { return m_nPolygonsRendered; }
			set { m_nPolygonsRendered = value; }
		}

		public string BackBufferSize 
		{
			get { return m_sBackBufferSize; }
		}

		public int ScreenWidth 
		{
			get 
			{
				// Zero is returned before Initialize and after the device is disposed.
				if( m_oDirect3DDevice != null )
				{
					return m_oDirect3DDevice.PresentationParameters.BackBufferWidth;
				}
				return 0;
			}
		}

		public int ScreenHeight 
		{
			get 
			{
				if( m_oDirect3DDevice != null )
				{
					return m_oDirect3DDevice.PresentationParameters.BackBufferHeight;
				}
				return 0;
			}
		}
		#endregion
	}
}
