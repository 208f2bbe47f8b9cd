/*
 * Holds shared game state in one instance that Inst() creates on first use: the engine, network
 * wrapper, session, our ship, the profile, the server flag and the primary key generator. Static
 * helpers convert between ship and math angles, build chassis and modules and attach them to a
 * ship, test an object's type by looking at its base types, and play a sound on a client when it
 * is in our ship's zone. Callers must set GameEngine, Session and OurShip before using PlaySound
 * or MyZone, because those members read them.
 */
using System;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for Globals.
	/// </summary>
	public class Globals
    {
        private DSGameEngine m_oGameEngine;
		private DSNetworkWrapper m_oNetwork;
		private Session			m_oSession;
		private ComplexEntity   m_oOurShip;
		private Profile			m_oProfile;
        private bool m_bIAmTheServer;
        private DSNetPrimaryKeyGenerator m_oPrimaryKey;
        
        private static Globals m_oSingletonInstanceOfMe;
		private Globals()
		{
		}
		
		/// <summary>
		/// Returns the same instance on every call; its state lives on that instance, not in
		/// statics.
		/// </summary>
		public static Globals Inst()
		{
			//If it's null we haven't been initialized yet
			if(Globals.m_oSingletonInstanceOfMe == null)
			{
				Globals.m_oSingletonInstanceOfMe = new Globals();
			}

			return Globals.m_oSingletonInstanceOfMe;
		}

		#region public struct QuadVertex
		/// <summary>
		/// Each vertex has a position, a packed colour and two texture coordinate pairs.
		/// </summary>
		public struct QuadVertex
		{
			public float X;
			public float Y;
			public float Z;
			public uint color;
			public float Tu1;
			public float Tv1;
			public float Tu2;
			public float Tv2;
		}

		#endregion //public struct QuadVertex

		#region public static double ShipAngleToMathAngle(double nShipAngle)

		/// <summary>
		/// Computes 2π − a + π/2 and does not wrap the result. Ship angle 0 gives 2.5π (about
		/// 7.854), and ship angle π/2 gives 2π.
		/// </summary>
		public static double ShipAngleToMathAngle(double nShipAngle)
		{
			double nConvertedAngle = nShipAngle;
			nConvertedAngle = (2 * Math.PI) - nConvertedAngle;
			nConvertedAngle = nConvertedAngle + (Math.PI/2);

			return nConvertedAngle;
		}

		#endregion //public static double ShipAngleToMathAngle(double nShipAngle)

		#region public static double MathAngleToShipAngle(double nMathAngle)

		/// <summary>
		/// Computes π/2 − m + 2π, which undoes ShipAngleToMathAngle. For example, 2.5π maps back to
		/// 0, and math angle 0 gives 2.5π.
		/// </summary>
		public static double MathAngleToShipAngle(double nMathAngle)
		{
			double nConvertedAngle = nMathAngle;
			nConvertedAngle = (Math.PI/2) - nConvertedAngle;
			nConvertedAngle = nConvertedAngle + (2 * Math.PI);

			return nConvertedAngle;
		}

		#endregion //public static double MathAngleToShipAngle(double nMathAngle)

		#region AddChassis

		public static Chassis AddChassis(ComplexEntity oShip, int nChassisID, int nX, int nY)
		{
			Chassis oChassis = null;

			// CreatedAsNewItem runs before the offsets are set, and the chassis is attached to the
			// ship only at the end.
			oChassis = new GenericChassis(oShip, nChassisID);
			oChassis.CreatedAsNewItem();
			oChassis.XOffset = nX;
			oChassis.YOffset = nY;
			oShip.AddChassis(oChassis);
			
			return oChassis;
		}

		#endregion //AddChassis

		#region AddModule

		public static Module AddModule(ComplexEntity oShip, Chassis oChassis, Type oType, int nX, int nY)
		{
			Module oModule = null;

			// oType needs a public constructor that takes one ComplexEntity, or Activator throws.
			// The cast fails if the type is not a Module. The new module is added to the chassis,
			// and the ship is only passed to its constructor.
			oModule = (Module)System.Activator.CreateInstance(oType, new object[] {oShip});	
			oModule.CreatedAsNewItem();
			oModule.XOffset = nX;
			oModule.YOffset = nY;
			oChassis.AddModule(oModule);
			
			return oModule;
		}

		public static Module AddModule(ComplexEntity oShip, Chassis oChassis, int nGenericModuleID, int nX, int nY)
		{
			GenericModule oModule = null;

			oModule = new GenericModule(oShip, nGenericModuleID);	
			oModule.CreatedAsNewItem();
			oModule.XOffset = nX;
			oModule.YOffset = nY;
			oChassis.AddModule(oModule);
			
			return oModule;
		}


		#endregion //AddModule

		#region public static bool ObjectIsComplexEntity(object oObjectToCheck)

		public static bool ObjectIsComplexEntity(object oObjectToCheck)
		{
			// Walks from the runtime type up through each BaseType until it reaches null, so a
			// subclass of ComplexEntity at any depth matches.
			Type oTypeToCheck = oObjectToCheck.GetType();
			do
			{
				if(oTypeToCheck == typeof(ComplexEntity))
				{
					return true;
				}
				oTypeToCheck = oTypeToCheck.BaseType;
			}while(oTypeToCheck != null);

			return false;
		}

		#endregion //public static bool ObjectIsComplexEntity(object oObjectToCheck)

		#region ObjectIs... Save Methods

		public static bool ObjectIsModule(object oObjToCheck)
		{
			// Matches only types one or two levels below Module. An object whose type is Module
			// itself, or a deeper subclass, returns false.
			if(oObjToCheck.GetType().BaseType == typeof(Module) ||
				oObjToCheck.GetType().BaseType.BaseType == typeof(Module))
			{
				return true;
			}
			return false;
		}

		public static bool ObjectIsChassis(object oObjToCheck)
		{
			// Only a direct subclass of Chassis matches.
			if(oObjToCheck.GetType().BaseType == typeof(Chassis))
			{
				return true;
			}
			return false;
		}

		#endregion

		#region public static int PlaySound(string sSoundKey, Location oLocation)

		public static int PlaySound(string sSoundKey, Location oLocation)
		{
			int nBufferID = -1;
			try
			{
				// On the server nothing plays and -1 is returned. A client plays the sound when no
				// location is given, when there is no ship yet, or when the zones match.
				if(!Globals.Inst().IAmTheServer)
				{
					if(oLocation == null || Globals.Inst().OurShip == null || Globals.Inst().OurShip.Location.ZoneID == oLocation.ZoneID)
					{
						nBufferID = Globals.Inst().GameEngine.DirectSound.PlaySound(sSoundKey);
					}
				}
			}
			catch(System.Exception oErr)
			{
				throw new System.Exception("Failed to play sound", oErr);
			}

			return nBufferID;
		}

		#endregion //public static int PlaySound(string sSoundKey, Location oLocation)

		#region Public Getters and Setters

		public DSGameEngine GameEngine
		{
			get{return this.m_oGameEngine;}
			set{this.m_oGameEngine = value;}
		}

		public Session Session
		{
			get{return this.m_oSession;}
			set{this.m_oSession = value;}
		}

		public ComplexEntity OurShip
		{
			get{return this.m_oOurShip;}
			set{this.m_oOurShip = value;}
		}

		public Profile Profile
		{
			get{return this.m_oProfile;}
			set{this.m_oProfile = value;}
		}

		public DSNetworkWrapper Network
		{
			get
			{
				// When no wrapper has been set, the engine's DirectPlay object is returned
				// instead.
				if(this.m_oNetwork == null && this.m_oGameEngine != null)
				{
					return this.m_oGameEngine.DirectPlay;
				}

				return this.m_oNetwork;
			}
			set{this.m_oNetwork = value;}
		}

		public bool IAmTheServer
		{
			get{return this.m_bIAmTheServer;}
			set{this.m_bIAmTheServer = value;}
		}

		public DSNetPrimaryKeyGenerator PrimaryKey
		{
			get{return this.m_oPrimaryKey;}
			set{this.m_oPrimaryKey = value;}
		}

		/// <summary>
		/// Current zone that the ship is in.
		/// </summary>
		public Zone MyZone
		{
			get
			{
				// Zones are keyed by the ship's ZoneID as a string. If Session or OurShip is
				// unset, this throws.
				Zone oZone = this.Session.Zones[this.OurShip.Location.ZoneID.ToString()];
				return oZone;
			}
		}

		#endregion //Public Getters and Setters

	}
}
