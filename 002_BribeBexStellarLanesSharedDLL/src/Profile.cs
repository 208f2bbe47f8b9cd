using System;
using System.Collections;
using IxtaLia;
using Microsoft.DirectX.DirectInput;

namespace BribeBex.StellarLanes.SharedDLL
{
	/// <summary>
	/// Summary description for Profile.
	/// </summary>
	public class Profile
	{
		/// <summary>
		/// Serialize stamps this version on every save, and DeSerialize rejects any stream at
		/// version 4 or below.
		/// </summary>
		private const int m_cCURRENT_PROFILE_VERSION = 5;

		private DSSortedList m_oUnassignedSkins = new DSSortedList();
		private DSSortedList m_oUnassignedModules = new DSSortedList();
		private DSSortedList m_oUnassignedChassis = new DSSortedList();
		private string m_sName = "";
		private ComplexEntity m_oOurShip;

		private bool m_bIsDirty;
		private System.Threading.Thread m_oSavingThread;

		public Profile()
		{
		}
		/// <summary>
		/// Reads the whole file and hands it to DeSerialize, which reports its own errors instead
		/// of throwing, so a bad file leaves this profile partly loaded.
		/// </summary>
		public void LoadFromFile(string sFileName)
		{
			string sBuf="";
			sBuf = DSMisc.GetBinaryFile(sFileName);
			DeSerialize(sBuf);
		}

		/// <summary>
		/// Writes this profile to disk. This method will only let one profile object write itself to disk at a time (synchronized method)
		/// </summary>
		public void SaveToFile(bool bWaitTillSaveFinished)
		{
			// The lock only guards the check and the start. A background save runs after the lock
			// is released and clears m_oSavingThread itself when it ends.
			lock(this)
			{
				// A waiting request first lets a running background save finish. Any other request
				// made while a save is still running is dropped, not queued, so changes made in
				// that time wait for the next call.
				System.Threading.Thread oRunningThread = m_oSavingThread;
				if(bWaitTillSaveFinished && oRunningThread != null)
				{
					oRunningThread.Join();
				}
				if(m_oSavingThread == null)
				{
					if(bWaitTillSaveFinished)
					{
						// Runs on the caller's thread, and m_oSavingThread stays null throughout.
						SaveToFileThreadingly();
					}
					else
					{
						m_oSavingThread = new System.Threading.Thread(new System.Threading.ThreadStart(SaveToFileThreadingly));
						m_oSavingThread.Priority = System.Threading.ThreadPriority.Lowest;
						m_oSavingThread.Start();
					}
				}
			}

		}

		/// <summary>
		/// This is the thread start method for the saving thread.
		/// </summary>
		private void SaveToFileThreadingly()
		{
			try
			{
				//In case the user turns off the computer half way through we save to a temporary file
				//and then copy it over our real file. Minimizes the window that our file will be trashed.
				DSMisc.PutBinaryFile(GetTempFileName(), Serialize());
				// Write to the .tmp file first and copy over the real file afterwards, so a crash
				// mid-write leaves the last good .DAT in place.
				System.IO.File.Copy(GetTempFileName(), GetFileName(), true);
				IsDirty = false;
			}
			catch(System.Exception oErr)
			{
				DSMisc.ShowErrors(oErr);
			}
			finally
			{
				// This runs even after a failed save, so a later call can try again.
				m_oSavingThread = null;
			}
		}

		public string GetFileName()
		{
			string sReturn = "";
			string sBuf="";

			sBuf = m_sName;
			// Both file names come from the profile name alone, so two profiles with the same name
			// share the same files.
			sReturn = DSMisc.GetDevelopmentAppPath() + sBuf + ".DAT";
			
			return sReturn;
		}

		public string GetTempFileName()
		{
			string sReturn = "";
			string sBuf="";

			sBuf = m_sName;
			sReturn = DSMisc.GetDevelopmentAppPath() + sBuf + ".tmp";
			
			return sReturn;
		}

		/// <summary>
		/// Routes an item to its list by runtime type. An item that is not a module, chassis or
		/// Skin is ignored without any error.
		/// </summary>
		public void AddItem(Item oItem)
		{
			if(Globals.ObjectIsModule(oItem)==true)
			{
				this.AddModule( (Module)oItem);
			}
			else
			{
				if(Globals.ObjectIsChassis(oItem)==true)
				{
					this.AddChassis( (Chassis)oItem );
				}
				else
				{
					if(oItem.GetType() == typeof(Skin))
					{
						// Unlike chassis and modules, a skin is not checked for a duplicate key
						// before it is added.
						this.m_oUnassignedSkins.Add(oItem.PKey, oItem);
					}
				}
			}
		}

		public void AddChassis(Chassis oChassis)
		{
			// The type is compared by name, so any class named AIChassis is refused, whatever its
			// namespace.
			if(oChassis.GetType().Name == "AIChassis")
			{
				throw new System.Exception("You've managed to get an AIChassis, how did that happen?");
			}

			// A chassis whose key is already present is ignored, so adding the same one twice is
			// harmless.
			if(this.UnassignedChassis.ContainsKey(oChassis.PKey) == false)
			{
				this.UnassignedChassis.Add(oChassis.PKey, oChassis);
			}
		}

		public void AddModule(Module oModule)
		{
			if(this.UnassignedModules.ContainsKey(oModule.PKey) == false)
			{
				this.UnassignedModules.Add(oModule.PKey, oModule);
			}
		}

		/// <summary>
		/// Goes through a Profile and assigns new primary keys to all the PKey fields. For use when storing a profile in a db after importing it into a system
		/// where another profile already exists in the db.
		/// </summary>
		public void UpdateProfilePKeyWithSocketID(long nSocketID)
		{
			Module		oModule = null;
			Chassis		oChassis = null;
			DSSortedList oNewList = null;
			DSSortedList oNewChassisList = null;

			//Assign PKeyID's to the entities
			if(this.m_oOurShip != null)
			{
				m_oOurShip.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
			}

			//Replace Keys
			if(this.m_oUnassignedModules != null)
			{
				oNewList = new DSSortedList();
				while(this.m_oUnassignedModules.Count > 0)
				{
					oModule = (Module)this.m_oUnassignedModules.GetByIndex(0);
					this.m_oUnassignedModules.RemoveAt(0);
					oModule.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
					oNewList.Add(oModule.PKey, oModule);
				}
				m_oUnassignedModules = oNewList;
			}

			//Replace Keys
			if(this.m_oUnassignedChassis != null)
			{
				oNewList = new DSSortedList();
				while(this.m_oUnassignedChassis.Count > 0)
				{
					oChassis = (Chassis)this.m_oUnassignedChassis.GetByIndex(0);
					this.m_oUnassignedChassis.RemoveAt(0);
					oChassis.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
					oNewList.Add(oChassis.PKey, oChassis);
				}
				m_oUnassignedChassis = oNewList;
			}


			//Replace Keys - recursive. First chassis, then modules
			if(this.m_oOurShip != null)
			{
				oNewChassisList = new DSSortedList();
				while(this.m_oOurShip.Chasses.Count > 0)
				{
					oChassis = (Chassis)this.m_oOurShip.Chasses.GetByIndex(0);
					this.m_oOurShip.Chasses.RemoveAt(0);
					oChassis.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
					oNewChassisList.Add(oChassis.PKey, oChassis);

					//Replace Keys
					oNewList = new DSSortedList();
					while(oChassis.Modules.Count > 0)
					{
						oModule = (Module)oChassis.Modules.GetByIndex(0);
						oChassis.Modules.RemoveAt(0);
						oModule.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
						oNewList.Add(oModule.PKey, oModule);
					}

					// Assigning this list replaces the chassis's module collection, so the chassis
					// never keeps entries under its old keys.
					oChassis.Modules = oNewList;
				}
				this.m_oOurShip.Chasses = oNewChassisList;
			}

		}

		/// <summary>
		/// Checks if there is a page that can fit a chassis inside it. Chassis have a page they reside on and 
		/// can't reside in the spot taken up by another chassis.
		/// </summary>
		/// <returns></returns>
		public int FindOpenChassisInventoryPage()
		{
			int[] anChassisPages = new int[10];
			int nPageCounter = 0;
			int nPage = 0;
			Chassis	oChassis = null;

			for(int i = 0; i < this.UnassignedChassis.Count; i++)
			{
				oChassis = (Chassis)this.UnassignedChassis.GetByIndex(i);
				// A chassis page is 12 units wide in XOffset, so an offset of 30 lands on page 2.
				// Pages 10 and above are not counted.
				nPage = (int)(oChassis.XOffset / 12.0);

				if(nPage < 10)
				{
					anChassisPages[nPage]++;
				}
			}

			// Returns the first page holding fewer than 8 chassis. If all 10 pages are full it
			// returns 0, the same answer as an empty first page.
			for(int i = 0; i < 10; i++)
			{
			 if(anChassisPages[i] < 8)
			 {
			   nPageCounter = i;
			   break;
			  }
			}

			return nPageCounter;
		}

		/// <summary>
		/// Checks if there is a page that can fit a module inside it.
		/// </summary>
		/// <returns></returns>
		public int FindOpenModuleInventoryPage()
		{
			int[] anModuleCount = new int[10];
			int nPageCounter = 0;
			int nPage = 0;
			Module oModule  = null;

			for(int i = 0; i < this.UnassignedModules.Count; i++)
			{
				oModule = (Module)this.UnassignedModules.GetByIndex(i);
				// A module page is 6 units wide, so an offset of 13 lands on page 2. Each page
				// holds up to 15 modules.
				nPage = (int)(oModule.XOffset / 6.0);

				if(nPage < 10)
				{
					anModuleCount[nPage]++;
				}
			}

			// If all 10 pages are full this returns 0, the same answer as when page 0 has room.
			for(int i = 0; i < 10; i++)
			{
				if(anModuleCount[i] < 15)
				{
					nPageCounter = i;
					break;
				}
			}

			return nPageCounter;
		}

		#region public string Serialize()

		public string Serialize()
		{
			string sReturn = "";
			Skin oSkin = null;
			Chassis		oChassis = null;
			Module		oModule = null;
			DSSerialize oSerial = new DSSerialize();

			//Name
			oSerial.Set(0, this.m_sName);

			//Our Ship
			if(this.m_oOurShip != null)
			{
				oSerial.Set(1, this.m_oOurShip.Serialize(null));
			}

			//Chassis
			oSerial.SetList(2);
			for(int i = 0; i < this.UnassignedChassis.Count; i++)
			{
				oChassis = (Chassis)this.UnassignedChassis.GetByIndex(i);
				// Each list entry is a pair: first the type name, then its data. DeSerialize walks
				// the list two at a time and builds each object from that name.
				oSerial.SetListItem(2, oChassis.GetType().Name);
				oSerial.SetListItem(2, oChassis.Serialize(null));
			}

			//Modules
			oSerial.SetList(3);
			for(int i = 0; i < this.UnassignedModules.Count; i++)
			{
				oModule = (Module)this.UnassignedModules.GetByIndex(i);
				oSerial.SetListItem(3, oModule.GetType().Name);
				oSerial.SetListItem(3, oModule.Serialize(null));
			}

			//Skin
			oSerial.SetList(4);
			for(int i = 0; i < this.UnassignedSkins.Count; i++)
			{
				oSkin = (Skin)this.UnassignedSkins.GetByIndex(i);
				// Only the skin's database ID is saved. On load every skin gets a new primary key.
				oSerial.SetListItem(4, oSkin.DBSkinID);
			}

			sReturn = oSerial.Serialize((int)m_cCURRENT_PROFILE_VERSION);
			return sReturn;	
		}

		#endregion //public string Serialize()

		#region public void DeSerialize(string sProfile)

		public void DeSerialize(string sProfile)
		{
			System.Reflection.Assembly oAssemblyInfo = null;
			Type	oType = null;
			Chassis	oChassis = null;
			int	    nDBID = 0;
			int nVersionInfo = 0;

			DSSerialize oSerial = new DSSerialize();
			ArrayList oList = null;
			Skin		oSkin = null;
			Module		oModule = null;

            try
            {
                oSerial.DeSerialize(sProfile, ref nVersionInfo);
                // Profiles at version 4 or older are rejected on purpose. The catch below reports
                // the error, and the profile stays empty.
                if(nVersionInfo <= 4)
                {
                    throw new System.Exception("No user will ever see this, but it will cause the profile to not load");
                }

			    this.m_sName = oSerial.GetString(0);
			
			    if(oSerial.Get(1) != null)
			    {
				    this.m_oOurShip = new ComplexEntity();
				    this.m_oOurShip.DeSerialize(null, (DSSerialize)oSerial.Get(1));
			    }

			    //Chassis
			    oList = oSerial.GetList(2);
			    for(int i = 0; i < oList.Count; i+=2)
			    {
				    oAssemblyInfo = System.Reflection.Assembly.Load("StellarLanes");
				    // The type name is looked up only in the SharedDLL namespace of the
				    // StellarLanes assembly. If the class has been renamed, the lookup gives null
				    // and the load fails.
				    oType = oAssemblyInfo.GetType("BribeBex.StellarLanes.SharedDLL." + (string)oList[i]);
				    oChassis = (Chassis)System.Activator.CreateInstance(oType, new object[] {m_oOurShip});
				    // Entries whose new instance is not Active are skipped, and their data is
				    // never read.
				    if(oChassis.Active)
				    {
					    oChassis.DeSerialize(null, (DSSerialize)oList[i+1]);
					    this.m_oUnassignedChassis.Add(oChassis.PKey, oChassis);
				    }
			    }

			    //Modules
			    oList = oSerial.GetList(3);
			    for(int i = 0; i < oList.Count; i+=2)
			    {
				    oAssemblyInfo = System.Reflection.Assembly.Load("StellarLanes");
				    oType = oAssemblyInfo.GetType("BribeBex.StellarLanes.SharedDLL." + (string)oList[i]);
				    oModule = (Module)System.Activator.CreateInstance(oType, new object[] {m_oOurShip});
				    if(oModule.Active)
				    {
					    oModule.DeSerialize(null, (DSSerialize)oList[i+1]);
					    this.m_oUnassignedModules.Add(oModule.PKey, oModule);
				    }
			    }

			    //Skin
			    oList = oSerial.GetList(4);
			    for(int i = 0; i < oList.Count; i++)
			    {			
				    nDBID = (int)oList[i];
				    oSkin = new Skin();
				    oSkin.DBSkinID = nDBID;
				    oSkin.PKeyObject = Globals.Inst().PrimaryKey.GetNewPrimarykey();
				    this.m_oUnassignedSkins.Add(oSkin.PKey, oSkin);
			    }

			    //We want to be alive when we join the game 
			    if(m_oOurShip != null)
			    {
				    // The ship is restored to full health so that it enters the game alive,
				    // whatever state was saved.
				    m_oOurShip.RestoreToFullHealth();
			    }
            }
            catch(System.Exception oErr)
            {
                DSMisc.ShowErrors(oErr);
            }
        }

		#endregion

		#region Public Getters and Setters

		public string Name
		{
			get{return this.m_sName;}
			set{this.m_sName = value;}
		}

		public DSSortedList UnassignedSkins
		{
			get{return this.m_oUnassignedSkins;}
			set{this.m_oUnassignedSkins = value;}
		}

		public DSSortedList UnassignedChassis
		{
			get{return this.m_oUnassignedChassis;}
			set{this.m_oUnassignedChassis = value;}
		}

		public DSSortedList UnassignedModules
		{
			get{return this.m_oUnassignedModules;}
			set{this.m_oUnassignedModules = value;}
		}


		public ComplexEntity OurShip
		{
			get{return this.m_oOurShip;}
			set{this.m_oOurShip = value;}
		}

		public bool IsDirty
		{
			get
			{
				return this.m_bIsDirty;
			}
			set
			{
				this.m_bIsDirty = value;
			}
		}

		#endregion //Public Getters and Setters
	}
}
