/*
 * Holds a list of modules keyed by primary key and passes each frame's advance, render, key and
 * network events, property totals, energy draws and damage on to them in list order. Placement
 * works on a cell grid: each module is asked whether a cell, taken relative to the module's own
 * offset, is occupied, and the cell colours and connector lists come from the module type allowed
 * at each cell. For drawing, the chassis is placed at a world position worked out from the parent
 * entity's position and the base chassis's offsets. Serialize and DeSerialize share fixed slots 0
 * to 10. On load, existing module instances with matching keys are reused, and leftover modules go
 * back to the profile when this is the local player's ship.
 */
using System;
using BribeBex.StellarLanes.SharedDLL;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;
using IxtaLia;
using System.Collections;
using System.Drawing;
using System.Reflection;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// An item that owns modules. AddModule points each module's Chassis and ParentEntity back at
	/// this chassis and its parent.
	/// </summary>
	public class Chassis : Item
	{
		/// <summary>
		/// Grid offset of this chassis. GetUpperLeftCornerWorldPt compares it with the base
		/// chassis's offsets, and GetCGridConnectors uses it to shift cell coordinates.
		/// </summary>
		private int m_nXOffset;
		private int m_nYOffset;
		/// <summary>
		/// Created by HoverStart and disposed and cleared by HoverStop.
		/// </summary>
		private Window_Popup	m_oPopup;
		
		/// <summary>
		/// Keyed by each module's PKey. Every loop in this class walks it by index with GetByIndex.
		/// </summary>
		private DSSortedList	m_oModules = new DSSortedList();
		
		//Properties		
		private int		m_nCGridWidth;
		/// <summary>
		/// Width and height of the chassis grid in cells. Rendering multiplies them by the
		/// GraphicConstants grid cell size to get world size.
		/// </summary>
		private int		m_nCGridHeight;
		/// <summary>
		/// Module grid size. Both constructors default it to 10x10, and DeSerialize overwrites it
		/// from slots 7 and 8.
		/// </summary>
		private int		m_nMGridWidth;
		private int		m_nMGridHeight;
		/// <summary>
		/// Serialized as an int in slot 2 and cast back on load.
		/// </summary>
		private enumChassisDirection	m_nDirection; 
		private string	m_sGUID = "";
		/// <summary>
		/// Written to slot 10. A value above zero makes RenderChassis3D look the skin up in the
		/// skins table.
		/// </summary>
		private int 	m_nDBSkinID;	//Skin that is displayed for this chassis...
		/// <summary>
		/// While this is empty, neither Render nor RenderForEditor3D draws the chassis texture, but
		/// modules are still drawn. It is not serialized.
		/// </summary>
		private string	m_sTexture = "";

		/// <summary>
		/// Gets a fresh primary key and a 10x10 module grid, and leaves the parent entity unset.
		/// </summary>
		public Chassis() : base()
		{
			this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
			
			m_nMGridWidth = 10;
			m_nMGridHeight = 10;
		}

		/// <summary>
		/// The module list is still empty here, so the ParentEntity override only reaches the base
		/// setter.
		/// </summary>
		public Chassis(ComplexEntity oParentEntity) : base()
		{
			this.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();

			m_nMGridWidth = 10;
			m_nMGridHeight = 10;		
			
			this.ParentEntity = oParentEntity;
		}
 

		/// <summary>
		/// The back-references are set before insertion, so the module's ParentEntity always
		/// matches this chassis's at the moment it is added.
		/// </summary>
		public virtual void AddModule(Module oModule)
		{
			oModule.Chassis = this;
			oModule.ParentEntity = this.ParentEntity;
			m_oModules.Add(oModule.PKey, oModule);
		}
		
		/// <summary>
		/// UnAssign runs while the module still points at this chassis. Only after that is the
		/// back-reference cleared and the key removed.
		/// </summary>
		public virtual void DelModule(Module oModule)
		{
			oModule.UnAssign();
			oModule.Chassis = null;
			
			m_oModules.Remove(oModule.PKey);
		}
		
		/// <summary>
		/// The item itself advances first, then each module in list order with the same elapsed
		/// time.
		/// </summary>
		override public void Advance(Session oSession, double nElapsedTime)
		{
			Module oModule = null;
			
			base.Advance(oSession, nElapsedTime);
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);

				oModule.Advance(oSession, nElapsedTime);
			}
		}
			
		
		public virtual void PreRenderRenderSettingsChange(RenderSettings oRenderSettings)
		{
			Module oModule = null;
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				oModule.PreRenderRenderSettingsChange(oRenderSettings);
			}
		}


		/// <summary>
		/// The texture is drawn in only two cases: the Default render type in the editor,
		/// unrotated, or the Topside type outside the editor, rotated by the parent's angle.
		/// Modules are rendered in every pass and are handed this chassis.
		/// </summary>
		new public virtual void Render(RenderSettings oRenderSettings)
		{
			Module oModule = null;
			
			if (m_sTexture.Length > 0)
			{
				if (oRenderSettings.RenderType == enumRenderType.Default && oRenderSettings.InGameScreen == enumGameScreen.Editor)
				{
					RenderChassis3D(m_sTexture, oRenderSettings, 0);
				}
				else if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen != enumGameScreen.Editor)
				{
					RenderChassis3D(m_sTexture, oRenderSettings, this.ParentEntity.Angle);
				}
			}	

			//Render Modules...
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				oModule.Render(oRenderSettings, this);
			}
		}

		/// <summary>
		/// The texture branch serves the Topside type and the Default type in the editor. In the
		/// editor, Default draws the grid overlay beneath the texture at 0.5, while Topside draws
		/// it above the texture at 0.65. The Modules pass lays each module out on the chassis grid
		/// inside the given rectangle.
		/// </summary>
		public override void RenderForEditor3D(Rectangle oAreaToDrawAt, RenderSettings oRenderSettings)
		{
			Rectangle oAreaToDrawModuleAt = Rectangle.Empty;
			Module oModule = null;
			Color drawColor;
			int nModuleXSize = 0;
			int nModuleYSize = 0;
					
			if (m_sTexture.Length > 0)
			{
				if (oRenderSettings.RenderType == enumRenderType.Topside || (oRenderSettings.RenderType == enumRenderType.Default && oRenderSettings.InGameScreen == enumGameScreen.Editor))
				{
					if (oRenderSettings.RenderType == enumRenderType.Default && oRenderSettings.InGameScreen == enumGameScreen.Editor)  RenderOverlaySquares(oRenderSettings, oAreaToDrawAt, 0.5);					
                    
                    Globals.Inst().GameEngine.RenderTexture2D(m_sTexture
                               , Rectangle.Empty              
                               , oAreaToDrawAt
                               , Rectangle.Empty              
                               , Microsoft.DirectX.Vector2.Empty
                               , 0.0
                               , oRenderSettings.PercentTransparent
                               , false
                               , oRenderSettings.BaseDrawColor.ToArgb());
				
					if (oRenderSettings.RenderType == enumRenderType.Topside && oRenderSettings.InGameScreen == enumGameScreen.Editor)  RenderOverlaySquares(oRenderSettings, oAreaToDrawAt, 0.65);
				}
			}
			
			if (oRenderSettings.RenderType == enumRenderType.Modules)
			{
				drawColor = oRenderSettings.BaseDrawColor;
				// In the editor, modules are drawn white. The caller's colour is saved first and
				// put back after the loop.
				if (oRenderSettings.InGameScreen == enumGameScreen.Editor) oRenderSettings.BaseDrawColor = Color.White;

				// Integer cell size in pixels. For example, a 200 px wide area with CGridWidth 5
				// gives 40 px per cell. A CGridWidth of 0 throws DivideByZeroException.
				nModuleXSize = oAreaToDrawAt.Width / this.CGridWidth;
				nModuleYSize = oAreaToDrawAt.Height / this.CGridHeight;
				

				
				for(int i = 0; i < m_oModules.Count; i++)
				{
					oModule = (Module) m_oModules.GetByIndex(i);
					
					// Grid y runs downward as negative numbers, so it is subtracted to move down
					// the screen. With 40 px cells, a module at XOffset 2 and YOffset -1 lands 80
					// px right of and 40 px below the area's corner.
					oAreaToDrawModuleAt = new Rectangle(oAreaToDrawAt.X + (nModuleXSize * oModule.XOffset),
										 				oAreaToDrawAt.Y - (nModuleYSize * oModule.YOffset),
										 				(nModuleYSize * oModule.MGridWidth),
										 				(nModuleYSize * oModule.MGridHeight));
					
					oModule.RenderForEditor3D(oAreaToDrawModuleAt, oRenderSettings);
				}
				
				//Put back color...
				oRenderSettings.BaseDrawColor = drawColor;
			}
		}

		/// <summary>
		/// Builds the screen rectangle from the world upper-left corner, sized as cells times cell
		/// size times zoom, with 1 px of padding on each side (origin -1, size +2). For example, 3
		/// cells of 16 at zoom 0.5 give 24 + 2 = 26 px. The rotation origin is the parent's
		/// position measured from that corner, so the texture turns about the entity's centre.
		/// </summary>
		public void RenderChassis3D(string sGraphicKey, RenderSettings oRenderSettings, double nAngle)
		{
			DSGobTable oDefTable = null;
			Microsoft.DirectX.Vector2 oDrawAt = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oUpperLeftCorner = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oUpperLeftScreenPt = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oDrawAtFromUpperLeft = Microsoft.DirectX.Vector2.Empty;
			Rectangle oRegionToDrawAt = Rectangle.Empty;
			
			oUpperLeftCorner = GetUpperLeftCornerWorldPt();
			oUpperLeftScreenPt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, oUpperLeftCorner);
			
			oRegionToDrawAt = new Rectangle((int)(oUpperLeftScreenPt.X-1), (int)(oUpperLeftScreenPt.Y-1), 
											(int)((this.m_nCGridWidth * GraphicConstants.m_cGRID_WIDTH) * oRenderSettings.ZoomLevel + 2), 
											(int)((this.m_nCGridHeight * GraphicConstants.m_cGRID_HEIGHT) * oRenderSettings.ZoomLevel + 2));
						
			oDrawAt = Globals.Inst().Session.ConvertWorldPtToScreenPt(oRenderSettings, this.ParentEntity.Pos);
			
			oDrawAtFromUpperLeft = new Microsoft.DirectX.Vector2(oDrawAt.X - oUpperLeftScreenPt.X, oDrawAt.Y - oUpperLeftScreenPt.Y);
			
			if (m_nDBSkinID > 0)
			{
				oDefTable = DSResourceManager.GetGlobalInstance().GetGobTable(GobConstants.m_cTABLE_SKINS);

				string sRegionKey = (string) oDefTable.FindValue(GobConstants.m_cCLMN_SKINID, m_nDBSkinID, GobConstants.m_cCLMN_SKINTEXTURENAME);
				
			}
			string sDamageGraphicKey = GetBDmgTextureKey();			
			
			Globals.Inst().GameEngine.RenderTexture2D(sGraphicKey
                               , Rectangle.Empty              
                               , oRegionToDrawAt
                               , Rectangle.Empty              
                               , oDrawAtFromUpperLeft
                               , nAngle
                               , oRenderSettings.PercentTransparent
                               , false
                               , oRenderSettings.BaseDrawColor.ToArgb());
		}

		/// <summary>
		/// Cell size here uses double division, so fractional cells place squares more evenly than
		/// the integer sizes in RenderForEditor3D. y runs 0, -1, … and is negated for the screen
		/// row, so y = -2 is the third row from the top.
		/// </summary>
		public void RenderOverlaySquares(RenderSettings oRenderSettings, Rectangle oAreaToDrawAt, double nTransparency)
		{
			double nXSize = 0;
			double nYSize = 0;
			Rectangle oDrawAt = Rectangle.Empty;
			string sGraphicKey = string.Empty;
			
			nXSize = (double) oAreaToDrawAt.Width / (double) this.CGridWidth;
			nYSize = (double) oAreaToDrawAt.Height / (double) this.CGridHeight;
			
			for (int x = 0; x < this.CGridWidth; x++)
			{
				for (int y = 0; y > -this.CGridHeight; y--)
				{
					oDrawAt = new Rectangle((int)((x * nXSize) + oAreaToDrawAt.X), 
											(int)((y * (-nYSize)) + oAreaToDrawAt.Y), 
											(int)nXSize, (int)nYSize);
					
					// Coloured squares appear only when an editor object is selected and the cell
					// is in use. The type is compared by exact equality, not by flag bits, so any
					// value other than the four listed stays grey.
					if (oRenderSettings.EditorDisplay != enumEditorObject.Unassigned && this.CGridIsInUse(x, y))
					{
						sGraphicKey = GraphicConstants.m_cGRID_GREY;						
						if (this.MGridModuleTypeAllowed(x, y) ==  enumModuleType.Weapon)	sGraphicKey = GraphicConstants.m_cGRID_RED;
						if (this.MGridModuleTypeAllowed(x, y) ==  enumModuleType.Engine)	sGraphicKey = GraphicConstants.m_cGRID_GREEN;
						if (this.MGridModuleTypeAllowed(x, y) ==  enumModuleType.PowerGen)	sGraphicKey = GraphicConstants.m_cGRID_YELLOW;							
						if (this.MGridModuleTypeAllowed(x, y) ==  enumModuleType.Other)		sGraphicKey = GraphicConstants.m_cGRID_PURPLE;							

                        Globals.Inst().GameEngine.RenderTexture2D(sGraphicKey
                               , Rectangle.Empty              
                               , oDrawAt
                               , Microsoft.DirectX.Vector2.Empty              
                               , 0.0
                               , nTransparency
                               , false
                               , Color.White.ToArgb());
					}
					
					// Connector cells get a blue square at a fixed 0.6 no matter what the editor
					// display is set to. It is drawn over any coloured square.
					if (this.CGridIsConnector(x, y))
					{
						Globals.Inst().GameEngine.RenderTexture2D(GraphicConstants.m_cGRID_BLUE
                               , Rectangle.Empty              
                               , oDrawAt
                               , Microsoft.DirectX.Vector2.Empty              
                               , 0.0
                               , 0.6
                               , false
                               , Color.White.ToArgb());
					}
				}
			}
		}

		/// <summary>
		/// Starts at the parent position minus half the base chassis's world size (floored), which
		/// is the base chassis's top-left corner. It then shifts by this chassis's offset relative
		/// to the base chassis. X grows with XOffset, and Y grows as YOffset falls. For example,
		/// with the base at (0,0), this chassis at (2,-1) and 16-unit cells, the shift is (+32,
		/// +16).
		/// </summary>
		virtual public Microsoft.DirectX.Vector2 GetUpperLeftCornerWorldPt()
		{
			Microsoft.DirectX.Vector2 oUpperLeftCorner = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oDrawUpperLeftAt = Microsoft.DirectX.Vector2.Empty;
			
			oUpperLeftCorner = new Microsoft.DirectX.Vector2((float)(this.ParentEntity.Pos.X - Math.Floor((ParentEntity.BaseChassis.CGridWidth * GraphicConstants.m_cGRID_WIDTH) / (double) 2)), 
  													 		 (float)(this.ParentEntity.Pos.Y - Math.Floor((ParentEntity.BaseChassis.CGridHeight * GraphicConstants.m_cGRID_HEIGHT) / (double) 2)));
												 		 
			oDrawUpperLeftAt = new Microsoft.DirectX.Vector2((float)(oUpperLeftCorner.X + ((this.m_nXOffset - ParentEntity.BaseChassis.XOffset) * GraphicConstants.m_cGRID_WIDTH)), 
  													 		 (float)(oUpperLeftCorner.Y + ((ParentEntity.BaseChassis.YOffset - this.m_nYOffset) * GraphicConstants.m_cGRID_HEIGHT)));
												 		

			return oDrawUpperLeftAt;
		}

		/// <summary>
		/// Float division keeps half cells, so a 3-cell-wide chassis with 16-unit cells has its
		/// centre 24 units from its left edge.
		/// </summary>
		virtual public Microsoft.DirectX.Vector2 GetCenterWorldPt()
		{
			Microsoft.DirectX.Vector2 oCenter = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oUpperLeftCorner = GetUpperLeftCornerWorldPt();

			oCenter = new Microsoft.DirectX.Vector2((float)(oUpperLeftCorner.X + (m_nCGridWidth * GraphicConstants.m_cGRID_WIDTH / 2f)),
													 (float)(oUpperLeftCorner.Y + (m_nCGridHeight * GraphicConstants.m_cGRID_HEIGHT / 2f)));

			return oCenter;
		}

		/// <summary>
		/// The unrotated centre is turned through the parent's rotation before the circle is built
		/// around it.
		/// </summary>
		virtual public RegionCircle GetCircleRegion(double nRadius)
		{				
			Microsoft.DirectX.Vector2 oCenter = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oRotatedCenter = Microsoft.DirectX.Vector2.Empty;
			RegionCircle oCR = null;
			
			oCenter = GetCenterWorldPt();
			oRotatedCenter = ParentEntity.GetRotatedWorldPt(oCenter);
			
			oCR = new RegionCircle(oRotatedCenter, (float)nRadius);
			
			return oCR;
		}

		/// <summary>
		/// Gives the damage skin key once structure falls below 75% of its maximum, and an empty
		/// string otherwise.
		/// </summary>
		string GetBDmgTextureKey()
		{
			string sDamageGraphicKey = "";
			
			if ((StructurePoints / MaxStructurePoints) < 0.75)
			{
				sDamageGraphicKey = "Skin_Damage2";
			}
			
			return sDamageGraphicKey;
		}


//Super Methods				
		public override void HoverStart()
		{	
			// A new popup is made on every hover start. HoverStop is what disposes it.
			m_oPopup = new Window_Popup();
			m_oPopup.Display(Globals.Inst().GameEngine.MouseCursor, this, m_sTexture, GetHoverRenderText());
		}
		
		public override void HoverStop()
		{
			if (m_oPopup != null)
			{
				m_oPopup.Dispose();
				m_oPopup = null;
			}
		}
		
		/// <summary>
		/// Extends the base hover lines with totals that include modules. Each extra line appears
		/// only when its total is non-zero. The percent reduction gets a "%" suffix and the fixed
		/// reduction does not.
		/// </summary>
		public override ArrayList GetHoverRenderText()
		{
			ArrayList oaList;
			double nDamRedux = 0;
			double nPercentDamRedux = 0;
			double nMass = 0;
			
			oaList = base.GetHoverRenderText();
			oaList.Add("Structure: " + StructurePoints.ToString("0")   + " / " + MaxStructurePoints.ToString("0"));

			nDamRedux = GetPropertyTotal(enumEntProperties.Structure_PercentDamageRedux, true);
			if (nDamRedux != 0)	oaList.Add("Damage Resist: " + nDamRedux.ToString("0.00") + "%");
			
			nPercentDamRedux = GetPropertyTotal(enumEntProperties.Structure_FixedDamageRedux, true);
			if (nPercentDamRedux != 0) oaList.Add("Damage Resist: " + nPercentDamRedux.ToString("0.00"));

			nMass = GetPropertyTotal(enumEntProperties.Structure_Mass, true);
			if (nMass !=0) oaList.Add("Mass: " + nMass.ToString("0") + " tons");
						
			return oaList;
		}

		/// <summary>
		/// Forwards the key state to every module in list order. The chassis itself does not react.
		/// </summary>
		virtual public void KeyProcess(Session oSession, Key oKey, bool bPressed)
		{
			Module oModule;
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				oModule.KeyProcess(oSession, oKey, bPressed);
			}
		}
		
		/// <summary>
		/// Forwards the network message to every module unchanged.
		/// </summary>
		virtual public void NetworkMessageReceived(Session oSession, long nMessageType, string sMessage)
		{
			Module oModule;
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				oModule.NetworkMessageReceived(oSession, nMessageType, sMessage);
			}
		}


		/// <summary>
		/// Slot layout: 0 and 1 are the chassis grid size, 2 is the direction, 3 and 4 are the
		/// offsets, 5 is the primary key, 6 holds module pairs, 7 and 8 are the module grid size, 9
		/// is base item data and 10 is the skin ID. DeSerialize reads the same indices, so any
		/// change has to be made in both. Texture and GUID_Obsolete are not written.
		/// </summary>
		public override DSSerialize Serialize(Session oSession)
		{
			Module oModule;

            DSSerialize oSerializeOut = new DSSerialize();
			oSerializeOut.Set(0, (System.Object) m_nCGridWidth);
			oSerializeOut.Set(1, (System.Object) m_nCGridHeight);
			oSerializeOut.Set(2, (System.Object) System.Convert.ToInt32(m_nDirection));
			oSerializeOut.Set(3, (System.Object) m_nXOffset);
			oSerializeOut.Set(4, (System.Object) m_nYOffset);

			oSerializeOut.Set(5, (System.Object) this.PKeyObject.Serialize());
				
			oSerializeOut.SetList(6);
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				// Each module adds two list entries: a type marker, then its own data. Null marks
				// GenericModule. Otherwise only the short class name is stored, and DeSerialize
				// puts the SharedDLL namespace back in front of it.
				if (oModule.GetType() != typeof(GenericModule))
				{
					oSerializeOut.SetListItem(6, oModule.GetType().Name);
				}
				else
				{
					oSerializeOut.SetListItem(6, null);
				}
				oSerializeOut.SetListItem(6, (System.Object) oModule.Serialize(oSession));
			}

			oSerializeOut.Set(7, (System.Object) m_nMGridWidth);
			oSerializeOut.Set(8, (System.Object) m_nMGridHeight);
			
			oSerializeOut.Set(9, (System.Object) base.Serialize(oSession));
			
			oSerializeOut.Set(10, (System.Object) m_nDBSkinID);

			return oSerializeOut;
		}
		
		/// <summary>
		/// Snapshots and clears the module list, then rebuilds it from slot 6. Each module is
		/// created by reflection with a constructor taking the parent entity, and only modules
		/// reporting Active are kept. The fresh instance is deserialized first so that its PKey
		/// comes from the data. If the snapshot held that key, the old instance is refreshed and
		/// re-added instead, which keeps outside references to it valid.
		/// </summary>
		public override void DeSerialize(Session oSession, DSSerialize oSerialize)
		{
			string sModuleClassName = string.Empty;
			Assembly oAssembly = null;
			Type oObjectType = null;
			ArrayList oModules = null;
			Module oModule = null;
			Module oModuleTemp = null;
			DSSortedList oTempModules = null;

			oTempModules = m_oModules.Clone();
			m_oModules.Clear();
			m_nCGridWidth = (int) oSerialize.GetInt(0);
			m_nCGridHeight = (int) oSerialize.GetInt(1);
			m_nDirection = (enumChassisDirection) oSerialize.GetInt(2);
			m_nXOffset = (int) oSerialize.GetInt(3);
			m_nYOffset = (int) oSerialize.GetInt(4);
			
			this.PKeyObject.DeSerialize((DSSerialize) oSerialize.Get(5));
				
			oModules = oSerialize.GetList(6);
			// Steps by two because slot 6 holds type-name and data pairs written by Serialize.
			for (int i = 0; i < oModules.Count; i += 2)
			{
				oAssembly = Assembly.Load("StellarLanes");
				if (oModules[i] == null)
				{
					sModuleClassName = typeof(GenericModule).Name;
				}
				else
				{
					sModuleClassName = (string) oModules[i];
				}

                oObjectType = oAssembly.GetType("BribeBex.StellarLanes.SharedDLL." + sModuleClassName);
                oModule = (Module) Activator.CreateInstance(oObjectType, new object[] { this.ParentEntity });
				if (oModule.Active)
				{					
					oModule.DeSerialize(oSession, (DSSerialize) oModules[i+1]);
					
					oModuleTemp = (Module) oTempModules.GetByKey(oModule.PKey);
					
					//Gotta put in a clean new module...
					if (oModuleTemp == null) this.AddModule(oModule);
					
					//We have a module in here already...
					if (oModuleTemp != null) 
					{
						oModuleTemp.DeSerialize(oSession, (DSSerialize) oModules[i+1]);
						this.AddModule(oModuleTemp);
						oTempModules.Remove(oModuleTemp.PKey);
					}
				}
			}
			
			// Modules in the snapshot that were not in the data are unassigned and moved to the
			// profile only for the local player's ship. Otherwise they are simply left out of the
			// rebuilt list.
			if (Globals.Inst().Profile != null && Globals.Inst().OurShip == this.ParentEntity)
			{
				for (int i = 0; i < oTempModules.Count; i++)
				{
					oModuleTemp = (Module) oTempModules.GetByIndex(i);
						
					oModuleTemp.UnAssign();
					Globals.Inst().Profile.AddModule(oModuleTemp);
				}
			}
			
			// These fields are read after the modules, matching the slot numbers and not any order
			// of dependence.
			m_nMGridWidth = (int) oSerialize.GetInt(7);
			m_nMGridHeight = (int) oSerialize.GetInt(8);
			
			base.DeSerialize(oSession, (DSSerialize) oSerialize.Get(9));
			
			m_nDBSkinID = (int) oSerialize.GetInt(10);
		}
		

		virtual public void Assign()
		{
		}
		
		/// <summary>
		/// Walks backwards because DelModule removes from the list being indexed, and walking
		/// forwards would skip entries. Each module goes to the profile when one exists. An
		/// exception is reported and stops the remaining removals.
		/// </summary>
		virtual public void UnAssign()
		{
			Module oModule;
			
			try
			{
				for (int i = m_oModules.Count - 1; i >= 0; i--)
				{
					oModule = (Module) m_oModules.GetByIndex(i);

					if (Globals.Inst().Profile != null)
					{
						Globals.Inst().Profile.AddModule(oModule);
					}

					this.DelModule(oModule);
				}
			}
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}
		}

		/// <summary>
		/// A cell counts as in use unless its allowed type contains every OpenSpace bit.
		/// </summary>
		public bool CGridIsInUse(int nXOffset, int nYOffset)
		{
			bool bAnswer = false;
			enumModuleType nType = enumModuleType.None;
			
			nType = MGridModuleTypeAllowed(nXOffset, nYOffset);
			bAnswer = ((nType & enumModuleType.OpenSpace) != enumModuleType.OpenSpace);

			return bAnswer;
		}

		/// <summary>
		/// True when all Connector bits are set in the allowed type, whatever other bits are
		/// present.
		/// </summary>
		public bool CGridIsConnector(int nXOffset, int nYOffset)
		{
			int nType;
			
			nType = (int) this.MGridModuleTypeAllowed(nXOffset, nYOffset);
			return ((nType & (int) enumModuleType.Connector) == (int) enumModuleType.Connector);
		}
		
		/// <summary>
		/// By default a cell allows All when some module occupies it and CantBeUsed otherwise.
		/// Overrides can describe a real layout.
		/// </summary>
		virtual public enumModuleType MGridModuleTypeAllowed(int nXOffset, int nYOffset)
		{
			if (MGridIsInUse(nXOffset, nYOffset)) return enumModuleType.All;
			return enumModuleType.CantBeUsed;
		}

		/// <summary>
		/// Scans x from 0 to width-1 and y from 0 down to -(height-1). Connectors are returned
		/// shifted by the chassis offset, so with offset (3,-2) the cell (1,-1) comes back as
		/// (4,-3).
		/// </summary>
		virtual public ArrayList GetCGridConnectors()
		{
			Point oPoint = Point.Empty;
			ArrayList oaConnector = new ArrayList();
			
			for (int x = 0; x < this.m_nCGridWidth; x++)
			{
				for (int y = 0; y > -this.m_nCGridHeight; y--)
				{
					if (this.CGridIsConnector(x, y)) 
					{
						oPoint = new Point(this.m_nXOffset + x, this.m_nYOffset + y);
						oaConnector.Add(oPoint);
					}					
				}
			}

			return oaConnector;
		}

		/// <summary>
		/// Each module is tested in its own coordinates: the location minus the module's offset.
		/// For example, location (5,-3) against a module at (4,-2) checks that module's cell
		/// (1,-1). Returns the first match in list order, or null.
		/// </summary>
		public Module GetModuleAtMGridLoc(int nMXOffset, int nMYOffset)
		{
			Module oAnswer = null;
			Module oModule;
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				
				if (oModule.MGridIsInUse(nMXOffset - oModule.XOffset, nMYOffset - oModule.YOffset)) 
				{
					oAnswer = oModule;
					break;
				}
			}

			return oAnswer;
		}


		/// <summary>
		/// Same test as GetModuleAtMGridLoc, but only reports whether any module matches.
		/// </summary>
		virtual public bool MGridIsInUse(int nMXOffset, int nMYOffset)
		{
			Module oModule = null;
			bool bAnswer = false;

			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);

				
				if (oModule.MGridIsInUse(nMXOffset - oModule.XOffset, nMYOffset - oModule.YOffset)) 
				{
					bAnswer = true;
					break;
				}
			}

			return bAnswer;
		}
		
		/// <summary>
		/// Checks each footprint cell the module uses that does not need OpenSpace. A cell
		/// conflicts if any module already on this chassis occupies it, including this module if it
		/// is already placed, or if the allowed type lacks any needed bit. For example, needed
		/// 0b0101 against available 0b0100 fails. Conflicts are recorded in module-local
		/// coordinates, in a new list made on each call.
		/// </summary>
		virtual public bool CanModuleBePlaced(Module oModule, int nMXOffset, int nMYOffset, ref ArrayList oaConflicts)
		{
			int nTypeNeeded = 0;
			int nTypeAvailable = 0;
			bool bAnswer = true;
			Point oCurPoint = Point.Empty;

			oaConflicts = new ArrayList();
			
			
			for (int x = 0; x < oModule.MGridWidth; x++)
			{
				for (int y = 0; y > -oModule.MGridHeight; y--)
				{
					nTypeNeeded = (int) oModule.MGridTypeNeeded(x, y);
					nTypeAvailable = (int) (this.MGridModuleTypeAllowed(nMXOffset + x, nMYOffset + y));
					
					//Can not place these!!!
					if (oModule.MGridIsInUse(x, y) && nTypeNeeded != (int) enumModuleType.OpenSpace)
					{
						if (MGridIsInUse(nMXOffset + x, nMYOffset + y) 
							|| (nTypeAvailable & nTypeNeeded) != nTypeNeeded)
						{
							oCurPoint = new Point(x, y);
							oaConflicts.Add(oCurPoint);
							bAnswer = false;
						}
					}
				}
			}
			
			return bAnswer;
		}

		/// <summary>
		/// The base implementation has no regions, so HitTest on a plain chassis always returns an
		/// empty Region.
		/// </summary>
		virtual public ArrayList GetRegions()
		{
			return new ArrayList();
		}

		/// <summary>
		/// Returns the first non-empty hit in region order, or a new empty Region when nothing is
		/// hit.
		/// </summary>
		virtual public Region HitTest(Region oTestRegion)
		{
			Region oAnswer = null;
			Region oTemp = null;
			Region oHit = new Region();
			ArrayList oRegions = GetRegions();
			
			for (int i = 0; i < oRegions.Count; i++)
			{
				oTemp = (Region) oRegions[i];
				oAnswer = oTemp.HitTest(oTestRegion);
				if (!Region.IsEmpty(oAnswer))
				{
					oHit = oAnswer;
					break;
				}
			}
			
			return oHit;
		}

		/// <summary>
		/// Fixed and percent reductions come from the chassis alone, not its modules. The reduced
		/// amount comes off structure, which is floored at zero. The rest is then spread at random
		/// across the modules. The return value is the part that was not passed to any module.
		/// </summary>
		virtual public double DealDamage(Session oSession, double nAmount, Region oDamageWhere)
		{
			bool bLostPeiceFlung = false;
			double nLeftOver = nAmount;
			double nRemainingToDeal = 0;
			double nCurDeal = 0;
			double nDamageReduxFixed = 0;
			double nDamageReduxPercent = 0;
			
			Module oModule = null;
			DSNetworkPacket oPckt = null;
			ComplexEntity oFlingEntity = null;
			
			try
			{
				//Reduce Damage by Redux...
				nDamageReduxFixed = GetPropertyTotal(enumEntProperties.Structure_FixedDamageRedux, false);
				nDamageReduxPercent = GetPropertyTotal(enumEntProperties.Structure_PercentDamageRedux, false);
				
				nLeftOver = base.ReduceDamage(nAmount, nDamageReduxFixed, nDamageReduxPercent);
				
				StructurePoints -= nLeftOver;
				StructurePoints = DSMisc.Max(0, StructurePoints);
				
				nRemainingToDeal = nLeftOver;
				
				// Each module has a 50% chance to take a random share of remaining / count. For
				// example, with 100 remaining, 4 modules and a roll of 0.5, a module takes 12.5
				// and 87.5 remains. The loop stops early once nothing remains.
				for (int i = 0; i < m_oModules.Count && nRemainingToDeal > 0; i++)
				{
					oModule = (Module) m_oModules.GetByIndex(i);

					if(DSMisc.GetRnd() < 0.5)
					{
						nCurDeal = DSMisc.GetRnd() * (nRemainingToDeal / m_oModules.Count);
						nRemainingToDeal -= nCurDeal;
						
						oModule.DealDamage(nCurDeal, oDamageWhere);
					}
				}

				// The rolling text gets both the post-reduction amount and the original amount.
				this.ParentEntity.AccrueDamageRollingText(oDamageWhere.ConvertToPointLocation(), nLeftOver, nAmount);
				
				if (StructurePoints < 0 
					&& Globals.Inst().IAmTheServer 
					&& this.ParentEntity != null)
				{
					//Check to see if dependent Children Exist on the chassis, if it does, do nothing, otherwise...
					if (this.ParentEntity.GetDependentChildrenOfChassis(this).Count == 0)
					{
						bLostPeiceFlung = false;
						oFlingEntity = this.ParentEntity;
						
						//Blow off Chassis!!!
						if (DSMisc.GetRnd() < 0.1) 
						{
							//10% chance of flinging parts off...
							bLostPeiceFlung = true;
							SpinOffLostPeice(oSession);
						}
						else if (DSMisc.GetRnd() < 0.2)
						{
							//20% chance of losing parts...
							bLostPeiceFlung = true;
							oFlingEntity.RemoveChassis(this);
						}
						
						if (bLostPeiceFlung == true)
						{
							oPckt = NetMsg.Pckt_EntityRemoveChassis(oFlingEntity, this);
							oSession.SendMsgOnToAllPlayersInSession(oPckt);
						}
					}

				}
			} 
			catch (Exception ex)
			{
				DSMisc.ShowErrors(ex);
			}
			
			return nRemainingToDeal;
		}
		
		/// <summary>
		/// Builds a new ownerless entity at the chassis's rotated centre, with the parent's
		/// velocity and angle and a random spin in [-3, 3). The chassis is moved from the parent to
		/// that entity, which is then added to the parent's latest zone.
		/// </summary>
		private void SpinOffLostPeice(Session oSession)
		{
			Microsoft.DirectX.Vector2 oCenter = Microsoft.DirectX.Vector2.Empty;
			Microsoft.DirectX.Vector2 oRotatedCenter = Microsoft.DirectX.Vector2.Empty;
			ComplexEntity oFlingEntity = null;
			Zone oZone = null;

			oFlingEntity = new ComplexEntity();
			
			oCenter = GetCenterWorldPt();
			oRotatedCenter = ParentEntity.GetRotatedWorldPt(oCenter);
			
			oFlingEntity.OwnerSocketID = MiscConstants.m_cNOSOCKETIDASSIGNED;
			oFlingEntity.CanPickUpItems = false;
			oFlingEntity.Pos = oRotatedCenter;
			oFlingEntity.Vel = this.ParentEntity.Vel;
			oFlingEntity.Angle = this.ParentEntity.Angle;
			oFlingEntity.AngularMomentum = (DSMisc.GetRnd() * 6) - 3;
			
			ParentEntity.RemoveChassis(this);
			oZone = oSession.Zones[this.ParentEntity.MostUpToDateLoc.ZoneID.ToString()];
			oFlingEntity.AddChassis(this);

			oZone.AddEntity(oSession, oFlingEntity, true);
		}


		virtual public void Collision(Entity oCollidedWith, double nElapsedTime, Region oCollisionRegion)
		{
		}
		
		/// <summary>
		/// With children, module totals are added to the base total, except for HUD_HPDetail, which
		/// takes the largest value. For example, a base of 2 with modules at 3 and 5 gives 10, or 5
		/// for HUD_HPDetail.
		/// </summary>
		override public double GetPropertyTotal(enumEntProperties nPropertyToGet, bool bIncludeChildren)
		{
			Module oModule;
			double nAnswer = 0;
			
			nAnswer = base.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
			if (bIncludeChildren)
			{
				for (int i = 0; i < m_oModules.Count; i++)
				{
					oModule = (Module) m_oModules.GetByIndex(i);
					
					if (nPropertyToGet == enumEntProperties.HUD_HPDetail)
					{
						nAnswer = DSMisc.Max(nAnswer, oModule.GetPropertyTotal(nPropertyToGet, bIncludeChildren));
					}
					else
					{
						nAnswer += oModule.GetPropertyTotal(nPropertyToGet, bIncludeChildren);
					}
				}
			}
			return nAnswer;
		}
		
		/// <summary>
		/// The base result comes first. Each module is then asked for the request minus the running
		/// total, and its result is added to that total.
		/// </summary>
		override public double TakeEnergy(double nAmountToTake)
		{
			Module oModule;
			double nAmtLeft = 0;
			
			nAmtLeft = base.TakeEnergy(nAmountToTake);
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				nAmtLeft += oModule.TakeEnergy(nAmountToTake - nAmtLeft);
			}
			
			return nAmtLeft;
		}
		
		/// <summary>
		/// Resets the chassis and every module to full structure.
		/// </summary>
		public void RestoreToFullHealth()
		{
			Module oModule;
			
			this.StructurePoints = this.MaxStructurePoints;
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);
				oModule.StructurePoints = oModule.MaxStructurePoints;
			}
		}

		/// <summary>
		/// Damage is chained through the modules in list order, with each module reducing what the
		/// previous one passed on.
		/// </summary>
		virtual public double GetPreArmorDamageReduction(double nDamage)
		{
			Module oModule;
			double nLeftOver = nDamage;
			
			for (int i = 0; i < m_oModules.Count; i++)
			{
				oModule = (Module) m_oModules.GetByIndex(i);

				nLeftOver = oModule.GetPreArmorDamageReduction(nLeftOver);
			}
			
			return nLeftOver;
		}
		

//Properties
		
		public int XOffset
		{
			get {return m_nXOffset;}
			set {m_nXOffset = value;}
		}
		
		public int YOffset
		{
			get {return m_nYOffset;}
			set {m_nYOffset = value;}
		}
		
		/// <summary>
		/// The setter swaps the list without touching the modules' Chassis or ParentEntity
		/// references.
		/// </summary>
		public DSSortedList Modules
		{
			get {return m_oModules;}
			set {m_oModules = value;}
		}

		public string GUID_Obsolete
		{
			get { return m_sGUID; }
			set { m_sGUID = value;}
		}

		/// <summary>
		/// These are declared with new, so a call made through an Item reference reaches the base
		/// member, not these fields.
		/// </summary>
		new virtual public int CGridWidth
		{
			get {return m_nCGridWidth;}
			set {m_nCGridWidth = value;}
		}
		new virtual public int CGridHeight
		{
			get {return m_nCGridHeight;}
			set {m_nCGridHeight = value;}
		}
		virtual public int MGridWidth
		{
			get {return m_nMGridWidth;}
			set {m_nMGridWidth = value;}
		}
		virtual public int MGridHeight
		{
			get {return m_nMGridHeight;}
			set {m_nMGridHeight = value;}
		}
		virtual public enumChassisDirection Direction
		{
			get {return m_nDirection;}
			set {m_nDirection = value;}
		}
		
		public int DBSkinID
		{
			get { return m_nDBSkinID; }
			set { m_nDBSkinID = value; }
		}
		
		public string Texture
		{
			get { return m_sTexture ; }
			set { m_sTexture = value ;}
		}

		/// <summary>
		/// The new parent is pushed to every current module before the base property is set.
		/// </summary>
		public override ComplexEntity ParentEntity
		{
			get {return base.ParentEntity;}
			set 
			{
				Module oCurModule = null;
				
				for (int i = 0; i < m_oModules.Count; i++)
				{
					oCurModule = (Module) m_oModules.GetByIndex(i);
					oCurModule.ParentEntity = value;
				}
				
				base.ParentEntity = value;
			}
		}
	}
}
