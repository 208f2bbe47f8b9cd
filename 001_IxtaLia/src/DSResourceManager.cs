using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace IxtaLia
{
	///<summary>
	/// The LoadedTexture class is simply a wrapper around the Texture
	/// class and extra information about how the texture was loaded.
	/// This information is used when the application is restored from
	/// minimized to full screen mode.</summary>
	//----------------------------------------------------------------------
	public class LoadedTexture
	{
		/// <summary>
		/// Full surface size as measured after loading; it stays zero until the texture is created
		/// on a device.
		/// </summary>
		private Vector2 vSize;
		///<summary> 
		/// Texture
		///</summary>
		public Texture oTexture;
		///<summary> 
		/// FileName
		///</summary>
		public String sFileName;
		///<summary>
		/// RedirectedTextureKey
		///</summary>
		public String sRedirectedTextureKey;
		///<summary> 
		/// AlphaColor
		///</summary>
		public Color oAlphaColor;
		///<summary> 
		/// IsSystemResource
		///</summary>
		public Boolean bIsSystemResource;
		///<summary> 
		/// Stream
		///</summary>
		public Stream oStream;

		///<summary> 
		/// Returns the actual size of this texture without any picking modifiers
		/// as a DirectX Vector2.
		///</summary>
		//------------------------------------------------------------------
		public Vector2 Size
		{
			get
			{
				// Subtracts the four picking margins from the full size. For example, a 256 by 256
				// sheet with left 32 and right 160 gives a width of 256 - 32 - 160 = 64.
				Vector2 v = new Vector2( ((vSize.X - m_nRealPicLeft) - m_nRealPicRight),
										((vSize.Y - m_nRealPicTop) - m_nRealPicBottom));
				return v;
			}
		}
		
		///<summary> 
		/// Sets/Returns the actual size of this texture as a DirectX Vector2.
		/// This is what is returned by the .Size property if no redirection
		/// is in effect.</summary>
		//------------------------------------------------------------------
		public Vector2 UnModifiedSize
		{
			// This value is also fed back as the requested width and height when the texture is
			// reloaded. While it is zero, the size is taken from the image.
			get { return this.vSize; }	
			set { this.vSize = value; }
		}

		// pic info
		///<summary> 
		/// Something
		///</summary>
		public Int64 m_nRealPicLeft;
		///<summary> 
		/// Something
		///</summary>
		public Int64 m_nRealPicTop;
		///<summary> 
		/// Something
		///</summary>
		public Int64 m_nRealPicRight;
		///<summary> 
		/// Something
		///</summary>
		public Int64 m_nRealPicBottom;
	}




	///<summary>
	/// The LoadedSound class is simply a wrapper around the SecondaryBuffer
	/// class and extra information about how the sound was loaded.
	/// This information is used when the application is restored from
	/// minimized to full screen mode.
	/// </summary>
	//---------------------------------------------------------------------
	public class LoadedSound
	{
		///<summary> 
		/// dtLastPlayed
		///</summary>
		public DateTime dtLastPlayed = DateTime.MinValue;
		///<summary> 
		/// NSecondsBetweenPlays
		///</summary>
		public Double nSecondsBetweenPlays;
		///<summary> 
		/// MaxSoundBuffers
		///</summary>
		public Int64 nMaxSoundBuffers;
		///<summary> 
		/// sKey
		///</summary>
		public String sKey = "";
		///<summary> 
		/// sFileName
		///</summary>
		public String sFileName = "";
		///<summary> 
		/// m_oSoundInstances
		///</summary>
		public ArrayList m_oSoundInstances = new ArrayList();
		///<summary> 
		/// IsSystemResource
		///</summary>
		public Boolean bIsSystemResource;
		///<summary> 
		/// Stream
		///</summary>
		public Stream oStream;
	}





	///<summary>
	/// Class for managing resources in this managed code.
	///</summary>
	//---------------------------------------------------------------------
	public class DSResourceManager
	{
		// instance member variables
		//------------------------------
		///<summary> 
		/// The Sound Device
		///</summary>
		private Microsoft.DirectX.DirectSound.Device m_oDirectSoundDevice;
		///<summary> 
		/// The Direct 3D Device
		///</summary>
		private Microsoft.DirectX.Direct3D.Device m_oDirect3DDevice;
		///<summary> 
		/// A SortedList of the loaded sounds.
		/// <c>SortedList&lt;key, LoadedSound&gt;</c>
		///</summary>
		private DSSortedList m_oLoadedSounds = new DSSortedList();
		///<summary> 
		/// A SortedList of the loaded textures.
		/// <c>SortedList&lt;key, LoadedTexture&gt;</c>
		///</summary>
		private DSSortedList m_oLoadedTextures = new DSSortedList();
		///<summary> 
		/// A SortedList of the GOB Files.
		/// <c>SortedList&lt;GOBFilename, GobFile&gt;</c>
		///</summary>
		private DSSortedList m_oLoadedGobFiles = new DSSortedList();
		///<summary> 
		/// A SortedList of the fonts.
		/// <c>SortedList&lt;FontKey, Font&gt;</c>
		///</summary>
		private DSSortedList m_oLoadedFonts = new DSSortedList();
		///<summary> 
		/// Constant name "Arial"
		///</summary>
		private String m_cSTANDARDFONT_NAME = "Arial";
		///<summary> 
		/// Constant key "Arial Standard"
		///</summary>
		private const String m_cSTANDARDFONT_KEY = "Arial Standard";



		// static member variables
		//——————————————————————
		///<summary> 
		/// It's kind of lame to have a singleton instance with a static
		/// identifier, but we can't have a custom event handler exist
		/// in a global variable.  We need the member function.
		///</summary>
		private static DSResourceManager m_oSingletonInstanceOfMe; // singleton instance 
		
		



		///<summary>
		/// Constructor
		///</summary>
		//------------------------------------------------------------------
		private DSResourceManager ()
		{
		}


		///<summary>
		/// Returns the global instance of the
		/// DSResourceManager.
		///</summary>
		//------------------------------------------------------------------
		public static DSResourceManager GetGlobalInstance()
		{
			// Lazy creation with no locking; the first caller creates the instance.
			if( DSResourceManager.m_oSingletonInstanceOfMe == null )
			{
				DSResourceManager.m_oSingletonInstanceOfMe = new DSResourceManager();
			}
			return DSResourceManager.m_oSingletonInstanceOfMe;
		}


		///<summary>
		/// Stores a reference to a newly created Direct Sound Device
		/// in the DSResourceManager instance.
		///</summary>
		//------------------------------------------------------------------
		public void OnCreateDevice( Microsoft.DirectX.DirectSound.Device oDirectSoundDevice )
		{
			this.m_oDirectSoundDevice = oDirectSoundDevice;
			// Sounds loaded before a device existed get their streams prepared here.
			this.OnRestoreSoundDeviceObjects();
		}


		///<summary>
		/// Stores a reference to a newly created Direct 3D Device
		/// and creates a copy of the Standard Font in it.
		///</summary>
		//------------------------------------------------------------------
		public void OnCreateDevice( Microsoft.DirectX.Direct3D.Device oDirect3DDevice )
		{
			Font oFont = null;
			this.m_oDirect3DDevice = oDirect3DDevice;
			// Textures queued while no device existed are created here, before the default font is
			// checked.
			this.OnRestore3DDeviceObjects();
			// Checking first keeps a device recreation from adding a second standard font; AddFont
			// also ignores duplicate keys.
			if( this.GetFont() == null )
			{
				// Height 14 matches the fixed size GetFontSize reports.
				oFont = new Font( this.m_oDirect3DDevice, 14, 0, FontWeight.Regular, 1, false, CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch, this.m_cSTANDARDFONT_NAME );
				this.AddFont( m_cSTANDARDFONT_KEY, oFont );
			}
		}


		///<summary>
		/// Restores all Direct 3D objects.
		///</summary>
		//------------------------------------------------------------------
		public void OnRestore3DDeviceObjects()
		{
			String sKey = "";
			Font oTempFont = null;
			// Iterating by index stays valid because RestoreLoadedTexture removes and re-adds the
			// same key, so the count and sorted order come back unchanged.
			for( int i = 0 ; i < this.m_oLoadedTextures.Count ; i++ )
			{
				sKey = (String)this.m_oLoadedTextures.GetKey(i);
				this.RestoreLoadedTexture( sKey );
			}
			for( int i = 0 ; i < this.m_oLoadedFonts.Count ; i++ )
			{
				oTempFont = (Font)this.m_oLoadedFonts.GetByIndex(i);
				// Fonts are kept across resets and only reset here, never recreated.
				oTempFont.OnResetDevice();
			}
		}

		///<summary>
		/// Restores all Direct Sound objects.
		///</summary>
		//------------------------------------------------------------------
		public void OnRestoreSoundDeviceObjects()
		{
			String sKey = "";
			for( int i = 0 ; i < this.m_oLoadedSounds.Count ; i++ )
			{
				sKey = (String)this.m_oLoadedSounds.GetKey(i);
				this.RestoreLoadedSound( sKey );
			}
		}

		
		
		///<summary>
		/// Loads a texture from an image stream.
		/// </summary>
		///<param name="sKey">
		/// The key to use when referring to this object through
		/// this resource manager.</param>
		///<param name="oImageStream">
		/// The stream providing the image.</param>
		///<param name="oAlphaColor">
		/// An alpha color in the image that should be treated as transparent.
		/// </param>
		//------------------------------------------------------------------
		public LoadedTexture LoadTexture( String sKey, Stream oImageStream, Color oAlphaColor )
		{
			// The stream is kept open and reused on every device restore, so the caller must not
			// dispose it.
			LoadedTexture oResult = null;
			try
			{
				oResult = new LoadedTexture();
				oResult.UnModifiedSize = new Vector2(0.0f,0.0f);
				oResult.sFileName = "";
				oResult.oStream = oImageStream;
				oResult.oAlphaColor = oAlphaColor;
				oResult.bIsSystemResource = false;
				// add the texture to our list.
				this.m_oLoadedTextures.Add( sKey, oResult );
				// Without a device, only the description is stored; the texture itself is built
				// later in OnCreateDevice.
				if( this.m_oDirect3DDevice != null )
				{
					RestoreLoadedTexture( sKey );
				}
			}
			catch( Exception oError )
			{
				// Any failure is rewrapped with the key so the caller can see which resource
				// failed. The original error is kept as the inner exception.
				throw new Exception( "IxtaLia.DSResourceManager.LoadTexture Failed loading <" + sKey + ">.", oError ); 
			}
			return oResult;
		}
		
		
		//<summary>
		/// Loads a texture from a file.
		/// </summary>
		///<param name="sKey">
		/// The key to use when referring to this object through
		/// this resource manager.</param>
		///<param name="sFileName">
		/// The name of the file to load.</param>
		//------------------------------------------------------------------
		public LoadedTexture LoadTexture( String sKey, String sFileName )
		{
			LoadedTexture oResult = null;
			// Color.Transparent means no color key; RestoreLoadedTexture takes the plain loader
			// path for it.
			oResult = this.LoadTexture( sKey, sFileName, Color.Transparent );
			return oResult;
		}




		//<summary>
		/// Loads a texture from a file
		/// </summary>
		///<param name="sKey">
		/// The key to use when referring to this object through
		/// this resource manager.</param>
		///<param name="sFileName">
		/// The filename of the file to load.</param>
		///<param name="oAlphaColor">
		/// An alpha color in the image that should be treated as transparent.
		/// </param>
		//------------------------------------------------------------------
		public LoadedTexture LoadTexture( String sKey, String sFileName, Color oAlphaColor )
		{
			LoadedTexture oResult = null;
			oResult = this.LoadTexture( sKey, sFileName, oAlphaColor, false );
			return oResult;
		}


		///<summary>
		/// Loads a texture from a system resource.
		/// </summary>
		///<param name="sKey">
		/// The key to use when referring to this object through
		/// this resource manager.</param>
		///<param name="sSysResName">
		/// The name of the system resource to load.</param>
		///<param name="bIsSystemResource">
		/// For system resources, must be set to <c>true</c>.
		/// </param>
		//------------------------------------------------------------------
		public LoadedTexture LoadTexture( String sKey, String sSysResName, Boolean bIsSystemResource )
		{
			LoadedTexture oResult = null;
			oResult = this.LoadTexture( sKey, sSysResName, Color.Transparent, bIsSystemResource );
			return oResult;
		}


		///<summary>
		/// Loads a texture from a file.
		/// </summary>
		///<param name="sKey">
		/// The key to use when referring to this object through
		/// this resource manager.</param>
		///<param name="sSysResName">
		/// The filename or system resource name of the file to load.</param>
		///<param name="oAlphaColor">
		/// An alpha color in the image that should be treated as transparent.
		/// </param>
		///<param name="bIsSystemResource">
		/// <c>true</c> if loaded from a system resource,
		/// otherwise <c>false</c>.
		///</param>
		//------------------------------------------------------------------
		public LoadedTexture LoadTexture( String sKey, String sSysResName, Color oAlphaColor, Boolean bIsSystemResource )
		{
			// This overload takes either a file path or an embedded resource name, depending on
			// bIsSystemResource.
			LoadedTexture oResult = null;
			try
			{
				oResult = new LoadedTexture();
				oResult.UnModifiedSize = new Vector2(0.0f,0.0f);
				oResult.sFileName = sSysResName;
				oResult.oAlphaColor = oAlphaColor;
				oResult.bIsSystemResource = bIsSystemResource;
				// add the texture to our list.
				this.m_oLoadedTextures.Add( sKey, oResult );
				if( this.m_oDirect3DDevice != null )
				{
					RestoreLoadedTexture( sKey );
				}
			}
			catch( Exception oError )
			{
				throw new Exception( "IxtaLia.DSResourceManager.LoadTexture Failed loading <" + sKey + ">.", oError ); 
			}
			return oResult;
		}



		///<summary>
		/// Restores a texture from a file.
		///</summary>
		///<param name="sKey">Key of the texture to restore.</param>
		//------------------------------------------------------------------
		private void RestoreLoadedTexture( String sKey )
		{
			// Rebuilds the Direct3D texture for one key from its recorded source. It also pushes
			// the new texture to every sprite entry that redirects to this key.
			LoadedTexture oCurrent = null;
			LoadedTexture oRedirectedTexture = null;
			SurfaceDescription oSurfaceDescription;
			Assembly oAssembly = null;
			Stream oTempStream = null;

			// get the texture
			oCurrent = (LoadedTexture)this.m_oLoadedTextures.GetByKey(sKey);
			// if it isn't redirected
			if( oCurrent.sRedirectedTextureKey == null || oCurrent.sRedirectedTextureKey.Length == 0 )
			{
				// remove it using the old key
				this.m_oLoadedTextures.Remove(sKey);
				if( oCurrent.bIsSystemResource == false )
				{
					if( oCurrent.oAlphaColor == Color.Transparent )
					{
						if( oCurrent.oStream == null )
						{
							// With no color key and no stream, the texture is read straight from
							// the file using the loader defaults.
							oCurrent.oTexture = TextureLoader.FromFile(this.m_oDirect3DDevice, oCurrent.sFileName);
						}
						else
						{
							oCurrent.oStream.Seek( 0, SeekOrigin.Begin );
							oCurrent.oTexture = TextureLoader.FromStream(this.m_oDirect3DDevice, oCurrent.oStream);
						}
					}
					else
					{
						if( oCurrent.oStream == null )
						{
							// The width and height come from UnModifiedSize. On the first load
							// these are zero, so the image size is used; on a restore, the size
							// measured earlier is passed back in.
							oCurrent.oTexture = TextureLoader.FromFile(this.m_oDirect3DDevice, oCurrent.sFileName, (int)oCurrent.UnModifiedSize.X, (int)oCurrent.UnModifiedSize.Y, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, oCurrent.oAlphaColor.ToArgb() );
						}
						else
						{
							// the streams tend to be positioned at the end
							// after all this reading and could potentially
							// fail if we don't seek back
							oCurrent.oStream.Seek( 0, SeekOrigin.Begin );
							oCurrent.oTexture = TextureLoader.FromStream(this.m_oDirect3DDevice, oCurrent.oStream, (int)oCurrent.UnModifiedSize.X, (int)oCurrent.UnModifiedSize.Y, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, oCurrent.oAlphaColor.ToArgb() );
						}
					}
				}
				else
				{
					// Resource names are looked up only in this assembly.
					oAssembly = Assembly.GetExecutingAssembly();
					oTempStream = oAssembly.GetManifestResourceStream(oCurrent.sFileName);
					if( oCurrent.oAlphaColor == Color.Transparent )
					{
						oCurrent.oTexture = TextureLoader.FromStream(this.m_oDirect3DDevice, oTempStream);
					}
					else
					{
						oCurrent.oTexture = TextureLoader.FromStream(this.m_oDirect3DDevice, oTempStream, (int)oTempStream.Length, (int)oCurrent.UnModifiedSize.X, (int)oCurrent.UnModifiedSize.Y, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, oCurrent.oAlphaColor.ToArgb() );
					}
				}
				// Level 0 holds the full surface, and its size becomes the base for all picking
				// margins.
				oSurfaceDescription = oCurrent.oTexture.GetLevelDescription(0);
				oCurrent.UnModifiedSize = new Vector2(oSurfaceDescription.Width, oSurfaceDescription.Height);
				// Re-adding restores the sorted position that callers iterating by index rely on.
				this.m_oLoadedTextures.Add( sKey, oCurrent );
				// now handle all references to this if some exist.
				for( int i = 0 ; i < m_oLoadedTextures.Count ; i++ )
				{
					// Scans every texture, so the cost of a restore grows with the total number of
					// loaded textures.
					oRedirectedTexture = (LoadedTexture)m_oLoadedTextures.GetByIndex(i);
					// if they are redirected and were redirected
					// to the texture with the name that
					// we're restoring
					if( oRedirectedTexture.sRedirectedTextureKey == sKey )
					{
						// Sprite entries share the sheet's texture object rather than owning a
						// copy.
						oRedirectedTexture.oTexture = oCurrent.oTexture;
					}
				}
			}
		}


		///<summary>
		/// Returns the requested texture.
		///</summary>
		//------------------------------------------------------------------
		public Texture GetTexture( String sKey )
		{
			// Throws through GetLoadedTexture for an unknown key; use IsTextureLoaded to probe.
			LoadedTexture oResult = null;
			oResult = this.GetLoadedTexture( sKey );
			return oResult.oTexture;
		}


		///<summary>
		/// Returns the LoadedTexture and additional information on it.
		///</summary>
		//------------------------------------------------------------------
		public LoadedTexture GetLoadedTexture( String sKey )
		{
			LoadedTexture oResult = null;
			oResult = (LoadedTexture)this.m_oLoadedTextures.GetByKey(sKey);
			if( oResult == null )
			{
				// Fails loudly instead of returning null, unlike GetLoadedSound and GetFont.
				throw new Exception( "Loaded Texture for key <" + sKey + "> not found." );
			}
			return oResult;
		}


		///<summary>
		/// Returns true if the texture was loaded.  If it was, <c>true</c> is returned.  If it was not, then <c>false</c> is returned.
		/// </summary>
		//------------------------------------------------------------------
		public Boolean IsTextureLoaded( String sKey )
		{
			LoadedTexture o = null;
			o = (LoadedTexture) this.m_oLoadedTextures.GetByKey(sKey);
			return o != null;
		}




		///<summary>
		/// Loads a sound from the specified stream.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="oImageStream">
		/// A stream containing the sound.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, Stream oImageStream )
		{
			LoadedSound oResult = null;
			// -1 is passed as the default buffer limit, and 0 means no delay between plays.
			oResult = this.LoadSound( sKey, oImageStream, -1L, 0 );
			return oResult;
		}




		///<summary>
		/// Loads a sound from the specified stream.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="oImageStream">
		/// A stream containing the sound.</param> 
		///<param name="nMaxSoundBuffers">The maximum number of concurrent
		/// instances of this sound.</param>
		///<param name="nSecondsBetweenPlays">
		/// Maximum number of times per second that this sound
		/// may be played.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, Stream oImageStream,
										Int64 nMaxSoundBuffers, Double nSecondsBetweenPlays )
		{
			LoadedSound oResult = null;
			oResult = new LoadedSound();
			oResult.sKey = sKey;
			oResult.sFileName = "";
			// The caller's stream is kept and used as the sound's data source for as long as the
			// entry exists.
			oResult.oStream = oImageStream;
			oResult.bIsSystemResource = false;
			oResult.nMaxSoundBuffers = nMaxSoundBuffers;
			oResult.nSecondsBetweenPlays = nSecondsBetweenPlays;
			this.m_oLoadedSounds.Add( sKey, oResult );
			// Unlike textures, sounds do not wait for a device. Only the data stream is prepared
			// here.
			this.RestoreLoadedSound( sKey );
			return oResult;
		}





		///<summary>
		/// Loads a sound from the specified filename.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="sFileName">
		/// The file name of the image to load.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, String sFileName )
		{
			LoadedSound oResult = null;
			// -1 is passed as the default buffer limit; nSecondsBetweenPlays stays at its default
			// of zero on this path.
			oResult = this.LoadSound( sKey, sFileName, false, -1L );
			return oResult;
		}





		///<summary>
		/// Loads a sound from the specified filename.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="sFileName">The file name of the image to load.</param>
		///<param name="nMaxSoundBuffers">The maximum number of concurrent
		/// instances of this sound.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, String sFileName,
					Int64 nMaxSoundBuffers )
		{
			LoadedSound oResult = null;
			oResult = this.LoadSound( sKey, sFileName, false,
						nMaxSoundBuffers );
			return oResult;
		}



		///<summary>
		/// Loads a sound from the specified filename.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="sFileName">The file name of the image to load.</param>
		///<param name="bIsASystemResource"><c>true</c> if this is a system
		/// resource, <c>false</c> if it is not.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, String sFileName,
					Boolean bIsASystemResource )
		{
			LoadedSound oResult = null;
			oResult = this.LoadSound( sKey, sFileName, bIsASystemResource, -1L );
			return oResult;
		}






		///<summary>
		/// Loads a sound from the specified filename.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="sFileName">The file name of the image to load.</param>
		///<param name="bIsASystemResource">
		/// <c>true</c> if this is a system resource, 
		/// <c>false</c> if it is not.</param>
		///<param name="nMaxSoundBuffers">
		/// The maximum number of concurrent
		/// instances of this sound.</param>
		//------------------------------------------------------------------
		public LoadedSound LoadSound( String sKey, String sFileName,
						Boolean bIsASystemResource, Int64 nMaxSoundBuffers )
		{
			LoadedSound oResult = null;
			oResult = new LoadedSound();
			oResult.oStream = null;
			oResult.sKey = sKey;
			oResult.sFileName = sFileName;
			oResult.bIsSystemResource = bIsASystemResource;
			oResult.nMaxSoundBuffers = nMaxSoundBuffers;
			this.m_oLoadedSounds.Add( sKey, oResult );
			this.RestoreLoadedSound( sKey );
			return oResult;
		}


		
		///<summary>
		/// Restores the the specified sound.
		///</summary>
		//------------------------------------------------------------------
		public void RestoreLoadedSound( String sKey )
		{
			// Ensures the entry has a data stream; no SecondaryBuffer is created here.
			Assembly oAssembly = null;
			Stream oTempStream = null;
			LoadedSound oResult = null;

			// get the sound
			oResult = (LoadedSound)this.m_oLoadedSounds.GetByKey(sKey);
			// Removed and re-added under the same key so the caller's index loop in
			// OnRestoreSoundDeviceObjects keeps its position.
			this.m_oLoadedSounds.Remove(sKey);
			if( oResult.bIsSystemResource == false )
			{
				if( oResult.oStream == null )
				{
					// A file is read into memory once. Later restores find the stream set and skip
					// the read.
					oResult.oStream = DSMisc.GetMemStreamFromFile(oResult.sFileName);
				}
			}
			else
			{
				// An embedded resource stream is fetched again on every restore, replacing the
				// previous one.
				oAssembly = Assembly.GetExecutingAssembly();
				oTempStream = oAssembly.GetManifestResourceStream(oResult.sFileName);
				oResult.oStream = oTempStream;
			}
			this.m_oLoadedSounds.Add(sKey, oResult);
		}



		///<summary>
		/// Returns the requested LoadedSound.
		///</summary>
		///<param name="sKey">The key uniquely identifying the
		/// sound being retrieved.</param>
		///<value>
		/// Returns a LoadedSound, or <c>null</c> if the sound could
		/// not be found.
		///</value>
		//------------------------------------------------------------------
		public LoadedSound GetLoadedSound( String sKey )
		{
			LoadedSound oLoadedSound = null;
			oLoadedSound = (LoadedSound)this.m_oLoadedSounds.GetByKey(sKey);
			return oLoadedSound;
		}




		///<summary>
		/// To support multiple instances of a single sound, the secondary
		/// buffers for sounds are stored in arrays.  When more than one play
		/// requests is made on a sound, they are routed to the
		/// (MaxInstances+1)-nth SecondaryBuffer, which may be all instances
		/// of that sound already playing.  If Max Instances is
		/// negative(unlimited instances), no sound will be interrupted.
		/// For most purposes, you can call this function
		/// with an index of 0, and you'll get a ready-to-use SecondaryBuffer.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="nIndex">The index of the sound buffer instance to
		/// update.  We store an array of Secondary Buffers in each of the
		/// LoadedSound objects to support simultaneous instances of the
		/// same sound.</param>
		//------------------------------------------------------------------
		public SecondaryBuffer GetSoundBuffer( String sKey, Int32 nIndex )
		{
			LoadedSound oSound = null;
			SecondaryBuffer oResult = null;
			oSound = (LoadedSound)this.m_oLoadedSounds.GetByKey(sKey);
			// Returns null for an unknown key or an index at or past the instance count.
			if( oSound != null && oSound.m_oSoundInstances.Count > nIndex )
			{
				oResult = (SecondaryBuffer)oSound.m_oSoundInstances[nIndex];
			}
			return oResult;
		}




		///<summary>
		/// Loads a Gob File.  While Gob Files are intended for
		/// use with art assets, they also contain any sound
		/// assets imported into Gob Editor(spring 2003 version and later).
		///</summary>
		///<param name="oGobFile">A DSGobFile object.</param>
		//------------------------------------------------------------------
		public void LoadGob( DSGobFile oGobFile )
		{
			this.LoadGob( oGobFile, oGobFile.FileName );
		}



		///<summary>
		/// Loads a Gob File.  While Gob Files are intended for
		/// use with art assets, they also contain any sound
		/// assets imported into Gob Editor(spring 2003 version and later).
		///</summary>
		///<param name="oGobFile">A DSGobFile object.</param>
		///<param name="sKey">The key to use when referring to this GOB File object
		/// through this resource manager.</param>
		//------------------------------------------------------------------
		public void LoadGob( DSGobFile oGobFile, String sKey )
		{
			LoadedTexture oTexture = null;
			LoadedTexture oMainTexture = null;
			DSGobTable oGobTable = null;
			ArrayList oSpriteSheetTextures = null;
			DataRow oDataRow = null;
			// A GOB with the same file name replaces the earlier one instead of adding a
			// duplicate.
			if(m_oLoadedGobFiles.Contains(oGobFile.FileName))
			{
				m_oLoadedGobFiles.Remove(oGobFile.FileName);
			}
			this.m_oLoadedGobFiles.Add(oGobFile.FileName,oGobFile);
			for( Int32 i = 0 ; i < oGobFile.Tables.Count ; i++ )
			{
				oGobTable = (DSGobTable)oGobFile.Tables.GetByIndex(i);
				if( oGobTable.TableType == enumTableType.Texture )
				{
					// The margins are set after loading, so this texture's Size reflects them only
					// once these four fields are assigned.
					oMainTexture = this.LoadTexture( oGobTable.TableName, oGobTable.File, Color.FromArgb( oGobTable.AlphaColor ) );
					oMainTexture.m_nRealPicLeft = oGobTable.RealPic_Left;
					oMainTexture.m_nRealPicTop = oGobTable.RealPic_Top;
					oMainTexture.m_nRealPicRight = oGobTable.RealPic_Right;
					oMainTexture.m_nRealPicBottom = oGobTable.RealPic_Bottom;
				}
				else if( oGobTable.TableType == enumTableType.SpriteSheet )
				{
					oSpriteSheetTextures = new ArrayList();
					// Columns 1 to 4 are used as left, top, width and height, and column 0 is the
					// sprite key. A DBNull cell leaves its field at zero.
					for( Int32 j = 0 ; j < oGobTable.DataTable.Rows.Count ; j++ )
					{
						oDataRow = oGobTable.DataTable.Rows[j];
						oTexture = new LoadedTexture();
						oTexture.oStream = oGobTable.File;
						oTexture.sRedirectedTextureKey = oGobTable.TableName;
						if( oDataRow[1].GetType() != typeof(System.DBNull) )
						{
							oTexture.m_nRealPicLeft = (Int32)oDataRow[1];
						}
						if( oDataRow[2].GetType() != typeof(System.DBNull) )
						{
							oTexture.m_nRealPicTop = (Int32)oDataRow[2];
						}
						if( oDataRow[1].GetType() != typeof(System.DBNull) && oDataRow[3].GetType() != typeof(System.DBNull) )
						{
							// This temporarily holds the right edge (left + width). It is turned
							// into a margin once the sheet size is known.
							oTexture.m_nRealPicRight = (Int32)oDataRow[1] + (Int32)oDataRow[3];
						}
						if( oDataRow[2].GetType() != typeof(System.DBNull) && oDataRow[4].GetType() != typeof(System.DBNull) )
						{
							oTexture.m_nRealPicBottom = (Int32)oDataRow[2] + (Int32)oDataRow[4];
						}

						// Sprite entries must be in the list before the sheet is loaded. The
						// redirect loop in RestoreLoadedTexture then gives them the sheet's
						// texture.
						this.m_oLoadedTextures.Add( oDataRow[0], oTexture );
						oSpriteSheetTextures.Add( oTexture );
					}
					oMainTexture = this.LoadTexture( oGobTable.TableName, oGobTable.File, Color.FromArgb( oGobTable.AlphaColor ) );
					// fill in the sizes of all of these textures and the alpha color
					for( Int32 j = 0 ; j < oSpriteSheetTextures.Count ; j++ )
					{
						oTexture = (LoadedTexture)oSpriteSheetTextures[j];
						// Right edge becomes the right margin. For example, on a 256-wide sheet, a
						// sprite at left 32 with width 64 has edge 96, giving margin 160 and a
						// Size.X of 64.
						oTexture.m_nRealPicRight = (Int64)oMainTexture.Size.X - oTexture.m_nRealPicRight;
						oTexture.m_nRealPicBottom = (Int64)oMainTexture.Size.Y - oTexture.m_nRealPicBottom;
						oTexture.oAlphaColor = oMainTexture.oAlphaColor;
						// Copies the sheet's measured size, which stays zero if no device existed
						// when the sheet was loaded.
						oTexture.UnModifiedSize = oMainTexture.UnModifiedSize;
					}
				}
				else if( oGobTable.TableType == enumTableType.Sound )
				{
					// Sound tables pass the table's own instance limit and play spacing.
					LoadSound( oGobTable.TableName, oGobTable.File, oGobTable.MaxSoundInstances, oGobTable.SecondsBetweenPlays );
				}
			}
		}


		///<summary>
		/// Unloads a Gob File by removing it from the list
		/// of loaded Gob Files.
		///</summary>
		///<param name="sFileName">
		/// The file name of the GOB to unload.</param>
		//------------------------------------------------------------------
		public void RemoveGob( String sFileName )
		{
			// Textures and sounds loaded from this GOB stay registered; only the GOB entry is
			// dropped.
			m_oLoadedGobFiles.Remove(sFileName);
		}




		///<summary>
		/// Searches all loaded Gob Files for a table
		/// with the table name requested.
		/// Note: This function searches every GOB table
		/// on every loaded GOB file.  This could be slow.
		///</summary>
		///<param name="sTableName">The table name to search for.</param>
		///<value>A GobTable object or <c>null</c> if no table with
		/// the passed in name is currently loaded.</value>
		//------------------------------------------------------------------
		public DSGobTable GetGobTable( String sTableName )
		{
			DSGobTable oResult = null;
			DSGobFile oTempGob = null;
			// Searched in the list's sorted order, so if several GOBs share a table name, the
			// first match wins.
			for( int i = 0 ; i < this.m_oLoadedGobFiles.Count && oResult == null ; i++ )
			{
				oTempGob = (DSGobFile)this.m_oLoadedGobFiles.GetByIndex(i);
				oResult = oTempGob.GetTable( sTableName );
				if( oResult != null )
				{
					break;
				}
			}
			return oResult;
		}




		///<summary>
		/// Inserts a font with the specified key.
		///</summary>
		///<param name="sKey">The key to use when referring to this object
		/// through this resource manager.</param>
		///<param name="oNewFont">Any type of font.</param>
		//------------------------------------------------------------------
		public void AddFont( String sKey, Font oNewFont )
		{
			// An exact type match is required, so subclasses of Font are rejected as well.
			if( oNewFont.GetType() != typeof(Font) )
			{
				throw new Exception("Font being passed in is not the proper version.  This usually indicates a mismatch in the version of Direct3DX included in the project.");
			}
			// A duplicate key is silently ignored, and the first font registered under it is kept.
			if( this.m_oLoadedFonts.ContainsKey(sKey) == false )
			{
				this.m_oLoadedFonts.Add( sKey, oNewFont );
			}
		}



		///<summary>
		/// Gets the font with the specified key.
		///</summary>
		///<param name="sKey">The key to use when referring to a font.
		/// </param>
		///<value>Returns the font or <c>null</c> if no font is
		/// found.</value>
		//------------------------------------------------------------------
		public Font GetFont( String sKey )
		{
			// Returns null for an unknown key rather than throwing.
			return (Font)this.m_oLoadedFonts.GetByKey(sKey);
		}



		///<summary>
		/// Returns a generic font.
		///</summary>
		//------------------------------------------------------------------
		public Font GetFont()
		{
			return this.GetFont(m_cSTANDARDFONT_KEY);
		}



		///<summary>
		/// Get the size of a character rendered in the Standard Font.
		///</summary>
		///<value>A Vector2 with the width(X) and
		/// height(Y)</value>
		//------------------------------------------------------------------
		public Vector2 GetFontSize()
		{
			// Fixed values that match the 14-high standard font created in OnCreateDevice; they
			// are not measured.
			Vector2 result = new Vector2(8, 14);
			return result;
		}



		///<summary>
		/// Get the size of a character rendered in the specified Font.
		///</summary>
		///<param name="sKey">The key of the font.</param>
		///<value>The requested font's size.</value>
		//------------------------------------------------------------------
		public Vector2 GetFontSize( String sKey )
		{
			throw new Exception("Font size calculations currently only work for the default font.");
		}

		///<summary>
		/// The Direct3D Device.
		///</summary>
		//------------------------------------------------------------------
		public Microsoft.DirectX.Direct3D.Device oDirect3DDevice
		{
			get { return this.m_oDirect3DDevice; }	
		}


		///<summary>
		/// List of loaded GOB files.
		///</summary>
		//------------------------------------------------------------------
		public DSSortedList GobFiles
		{
			// The live list is returned, so changes made by callers affect GetGobTable directly.
			get { return this.m_oLoadedGobFiles; }	
		}


		///<summary>
		/// List of loaded sounds.
		///</summary>
		//------------------------------------------------------------------
		public DSSortedList LoadedSounds
		{
			get { return this.m_oLoadedSounds; }	
		}


		///<summary>
		/// List of loaded fonts.
		///</summary>
		//------------------------------------------------------------------
		public DSSortedList LoadedFonts
		{
			get { return this.m_oLoadedFonts; }	
		}
	}
}
