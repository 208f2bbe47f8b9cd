/*
 * Holds the game's shared fixed values in groups: resource-file table and column names, menu form
 * names, graphic and sound keys, INI setting keys, loot IDs and a few sizes. Every value is a
 * public static field rather than const or readonly, so any code can reassign one at runtime and
 * every later reader sees the new value. Each group's empty constructor is never needed to read
 * the values. Other code reads them directly, for example Module scales grid sizes by the grid
 * cell constants and ItemSpecialTrait looks up trait names through the special traits table and
 * column names.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	public class MiscConstants
	{
		public MiscConstants()
		{			
        }

		public static Guid m_cAPPGUID = new Guid(0x876A3032, 65495, 18109, 145, 8, 180, 47, 97, 123, 155, 234);
		/// <summary>
		/// Module.CanLaunchProjectile treats a parent entity whose owner socket ID equals this -1
		/// marker as able to launch projectiles, whatever ship is ours.
		/// </summary>
		public static int m_cNOSOCKETIDASSIGNED = -1;
	}

	public class MenuConstants
	{
		public MenuConstants()
		{			
        }

		/// <summary>
		/// Each value is a form name used as a key to pick one of the menus, so a renamed form must
		/// be changed here too.
		/// </summary>
		public static string m_cMENU_MAIN = "frmMainMenu";
		public static string m_cMENU_SELPROFILE = "frmSelectProfile";
		public static string m_cMENU_ENTERIP = "frmEnterIP";
		public static string m_cMENU_NEWPROFILE = "frmNewProfile";
		public static string m_cMENU_WAITTOCONNECT = "frmConnecting";
		public static string m_cMENU_CHATLOBBY = "frmLobby";
		public static string m_cMENU_OPTIONS = "frmOptions";
		public static string m_cMENU_RESUME = "frmResume";
	}

	public class GobConstants
	{
		public GobConstants()
		{			
        }
		
		/// <summary>
		/// Name of the resource file that the table, texture and setting names below are looked up
		/// in.
		/// </summary>
		public static string m_cGOBNAME = "StellarLanes.gob";
		
		public static string m_cTABLE_FORMS = "Forms File";
		public static string m_cBORDER_GRAY = "Gray Border";
		/// <summary>
		/// The four border edge sizes are not equal (20, 24, 21 and 19), so code that lays out
		/// inside the gray border must use each side's own value rather than assume a symmetric
		/// margin.
		/// </summary>
		public static int m_cBORDER_GRAY_LEFTSIZE = 20;
		public static int m_cBORDER_GRAY_TOPSIZE = 24;
		public static int m_cBORDER_GRAY_RIGHTSIZE = 21;
		public static int m_cBORDER_GRAY_BOTTOMSIZE = 19;		
		
		public static string m_cTABLE_SETTINGS = "Settings";
		/// <summary>
		/// Setting keys read from the Settings table; the game server and the file server each have
		/// a separate IP and port entry.
		/// </summary>
		public static string m_cSETTING_SERVERIP = "ServerIP";
		public static string m_cSETTING_SERVERPORT = "ServerPort";
		public static string m_cSETTING_FILESERVERIP = "Server File Server IP";
		public static string m_cSETTING_FILESERVERPORT = "Server File Server Port";
		
		public static string m_cTABLE_SKINS = "Skins";
		/// <summary>
		/// The Skins table is keyed by SkinID, and each row names the texture to draw for that
		/// skin.
		/// </summary>
		public static string m_cCLMN_SKINID = "SkinID";
		public static string m_cCLMN_SKINTEXTURENAME = "Skin Texture Name";


		public static string m_cTABLE_LEVELS = "Levels";
		/// <summary>
		/// A level row spans an experience range from its starting to its stopping value and
		/// carries a benefit.
		/// </summary>
		public static string m_cCLMN_LEVELID = "LevelID";
		public static string m_cCLMN_STARTINGEXP = "Starting Exp";
		public static string m_cCLMN_STOPPINGEXP = "Stopping Exp";
		public static string m_cCLMN_BENEFIT = "Benefit";


		public static string m_cTABLE_SPECIALTRAITS = "Special Traits";
		/// <summary>
		/// ItemSpecialTrait.GetTraitDescription reads the "Name" column of this table, keyed by a
		/// trait's database ID.
		/// </summary>
		public static string m_cCLMN_SPECIALTRAITID = "SpecialTraitID";
		public static string m_cCLMN_ENUMERATIONID = "Enumeration ID";
		public static string m_cCLMN_MINVALUE = "Min Value";
		public static string m_cCLMN_MAXVALUE = "Max Value";
		public static string m_cCLMN_STRAITNAME = "Name";

		public static string m_cEDITOR_ARROW_LEFT = "Arrow Left";
		public static string m_cEDITOR_ARROW_DBLLEFT = "Arrow Double Left";
		public static string m_cEDITOR_ARROW_RIGHT = "Arrow Right";
		public static string m_cEDITOR_ARROW_DBLRIGHT = "Arrow Double Right";
		/// <summary>
		/// Width of an editor arrow graphic, used alongside the four arrow texture names above.
		/// </summary>
		public static int m_cEDITOR_ARROWWIDTH = 32;
		public static string m_cEDITOR_TAB = "Editor_Tab";
		
		public static string m_cTABLE_LOOT = "Loot";
		/// <summary>
		/// Column names of the Loot table; each percent entry is a separate column in one loot row.
		/// </summary>
		public static string m_cTABLE_LOOTID = "LootID";
		public static string m_cTABLE_PRCNT_CHASSIS = "Percent Chassis";
		public static string m_cTABLE_PRCNT_MODULE = "Percent Module";
		public static string m_cTABLE_PRCNT_SKIN = "Percent Skin";
		public static string m_cTABLE_PRCNT_LEGACY = "Percent Legacy";
		public static string m_cTABLE_PRCNT_SUPERCHARGED = "Percent SuperCharged";
		public static string m_cTABLE_PRCNT_CHARGED = "Percent Charged";
		public static string m_cTABLE_PRCNT_ADVANCED = "Percent Advanced";
		public static string m_cTABLE_PRCNT_EXPERT = "Percent Expert";
		public static string m_cTABLE_PRCNT_MORELOOT = "Percent More Loot";
		public static string m_cTABLE_CHASSIS = "GenericChassis";
		public static string m_cTABLE_MODULE = "GenericModule";
	}

	public class LootConstants
	{
		public LootConstants()
		{			
        }

		/// <summary>
		/// Fixed loot IDs; the seven values 1 to 7 are all distinct, so any one can be compared
		/// directly against a loot ID.
		/// </summary>
		public static int m_cALWAYSGETLOOT = 4;
		public static int m_cASTEROID_LARGE = 1;
		public static int m_cASTEROID_MEDIUM = 6;
		public static int m_cASTEROID_SMALL = 7;
		public static int m_cSHAGOT = 2;
		public static int m_cREDASTEROID = 3;
		public static int m_cVUX = 5;
	}

	public class GraphicConstants
	{
		
		public GraphicConstants()
		{			
        }

		/// <summary>
		/// FromArgb with three arguments sets full opacity, giving an opaque color with red 75,
		/// green 107 and blue 124.
		/// </summary>
		public static Color m_cBASICCOLOR = Color.FromArgb(75,107,124);
		public static string m_cSLFONT = "Aetherfox 14 Pt";
		public static string m_cSLFONTBIG = "Aetherfox 50 Pt";

		/// <summary>
		/// World size of one module grid cell; Module multiplies grid counts by these, so a module
		/// 3 cells wide spans 30 world units before zoom.
		/// </summary>
		public static long m_cGRID_WIDTH = 10;
		public static long m_cGRID_HEIGHT = 10;
		/// <summary>
		/// Texture keys for highlighting grid cells in different colors, plus the connector, center
		/// and potential-placement markers.
		/// </summary>
		public static string m_cGRID_PURPLE = "Grid_Highlight_Purple";
		public static string m_cGRID_GREEN = "Grid_Highlight_Green";
		public static string m_cGRID_YELLOW = "Grid_Highlight_Yellow";
		public static string m_cGRID_RED = "Grid_Highlight_Red";
		public static string m_cGRID_BLUE = "Grid_Highlight_Blue";
		public static string m_cGRID_GREY = "Grid_Highlight_Grey";
		public static string m_cGRID_CONNECTOR = "Grid_Highlight_Connector";
		public static string m_cGRID_CENTER = "Grid_Highlight_Center";
		public static string m_cGRID_POTENTIAL = "Grid_Highlight_Potentials";
		public static string m_cGOB_GRAPHICS_GRID = "Grid";
		public static string m_cGOB_TRANSPARENTFADEIN = "Transparent Particle";
		
		/// <summary>
		/// Texture keys for the in-game menu button and its bullets, with a maximum rise of 90 for
		/// the menu.
		/// </summary>
		public static string m_cINGAME_MENU = "InGameMenuButton";		
		public static string m_cINGAME_MENUBULLET = "InGameMenuBullet";
		public static int m_cINGAME_MENUMAXRISE = 90;

		public static string m_cINGAME_ENERGYBAR = "InGameEnergyBar";
		public static string m_cINGAME_ENERGYBAR_ENERGY = "InGameEnergyBar_Energy";
		public static string m_cINGAME_ENERGYBAR_STRUCT = "InGameEnergyBar_Structure";
		
		public static string m_cMENU_TITLE = "Main Menu Title";
	}

	public class SoundConstants
	{
		public SoundConstants()
		{			
        }

		public static string m_cMENUCLICK = "ButtonClick";
		public static string m_cMENUENTER = "ButtonEnter";
		public static string m_cTYPING = "KeyDown";
		public static string m_cNEWMSG = "NewMessage";
		public static string m_cPICKEDUPLOOT = "LootClaimed";
		public static string m_cLEVELUP = "LevelUp";
		public static string m_cPORTALTRANSIT = "Portal Transit";
	}

	public class INIFileConstants
	{
		public INIFileConstants()
		{			
        }

		public static string m_cFULLSCREEN = "FullScreen";
		public static string m_cRESOLUTION = "Resolution";
		/// <summary>
		/// Resolution used when the INI file gives none, 800 by 600.
		/// </summary>
		public static long m_cRES_DEFAULT_WIDTH = 800;
		public static long m_cRES_DEFAULT_HEIGHT = 600;
		
		/// <summary>
		/// The INI file name and the keys read from it for the last IP address, volume and mute
		/// state.
		/// </summary>
		public static string m_cINIFILENAME = "StellarLanes.ini";
		public static string m_cLASTIPUSED = "Last IP Used";
		public static string m_cVOLUME = "Volume";
		public static string m_cMUTED = "Muted";
	}
}
