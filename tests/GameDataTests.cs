using System;
using System.Collections;
using System.IO;
using System.Linq;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// Runs alone, after the parallel tests: loading the gob and spawning a universe would slow
    /// the network tests' timed resends.
    /// </summary>
    [CollectionDefinition("Game data", DisableParallelization = true)]
    public class GameDataCollection
    {
    }

    /// <summary>
    /// The shipped game data (data/StellarLanes.gob) as the programs read it.
    /// </summary>
    [Collection("Game data")]
    public class GameDataTests
    {
        private static readonly Lazy<DSGobFile> m_oGob = new Lazy<DSGobFile>(() =>
        {
            DSGobFile oGob = new DSGobFile();
            oGob.LoadGobFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GobConstants.m_cGOBNAME), GobConstants.m_cGOBNAME);
            return oGob;
        });

        /// <summary>
        /// Loads the shipped gob once per test run (the resource manager takes each texture key once).
        /// </summary>
        public static DSGobFile ShippedGob
        {
            get { return m_oGob.Value; }
        }

        [Fact]
        public void FormsFileHoldsEveryMenuControlTheClientCastsAndSettingsHaveTheReadersTypes()
        {
            // Form, type the client's frmMain casts to, control names.
            string[] saLookups =
            {
                "frmMainMenu DSButton cmdExit cmdConnect cmdOptions cmdJoinGame",
                "frmEnterIP DSButton cmdCancel cmdConnect",
                "frmEnterIP DSEditBox txtIP",
                "frmOptions DSSlider sldVolume",
                "frmOptions DSCheckBox chkMute chkFullScreen",
                "frmOptions DSComboBox cmbResolution",
                "frmOptions DSButton cmdSave cmdCancel",
                "frmOptions DSLabel lblVolumeNumber",
                "frmResume DSButton cmdExitToMenu cmdOptionsInGame cmdExitGame cmdResumeGame",
                "frmSelectProfile DSListBox lstProfiles",
                "frmSelectProfile DSButton cmdCreateNew cmdSelect cmdCancel",
                "frmNewProfile DSEditBox txtProfileName",
                "frmNewProfile DSButton cmdCancel cmdCreate",
                "frmConnecting DSLabel lblMessage lblPercent",
                "frmLobby DSEditBox txtMessage",
                "frmLobby DSListBox lstSessions lstLobbyChat lstUsers",
                "frmLobby DSButton cmdSend cmdJoin cmdPostDownloadRestart cmdQuit",
                "frmLobby DSLabel lblPostDownloadMessage lblSessionMessage lblFileDownloading_CurFileNumber " +
                    "lblFileDownloading_Name lblFileDownloading_FileProgress lblFileDownloading_TotalProgress lblFileDownloadingMessage"
            };
            DSForms oForms = new DSForms(null, null);
            DSGobTable oSettings = ShippedGob.GetTable(GobConstants.m_cTABLE_SETTINGS);

            oForms.LoadFromStream(ShippedGob.GetTable(GobConstants.m_cTABLE_FORMS).File);

            Assert.Equal(8, oForms.Count);
            foreach (string sLookup in saLookups)
            {
                string[] saParts = sLookup.Split(' ');
                DSForm oForm = oForms.GetForm(saParts[0]);
                Type oType = typeof(DSForm).Assembly.GetType("IxtaLia." + saParts[1]);

                for (int i = 2; i < saParts.Length; i++)
                {
                    Assert.True(oType.IsInstanceOfType(oForm.GetControl(saParts[i])), saParts[0] + "." + saParts[i]);
                }
            }
            Assert.Equal("127.0.0.1", (string)oSettings.FindValue(0, GobConstants.m_cSETTING_SERVERIP));
            Assert.Equal(5461, (int)oSettings.FindValue(0, GobConstants.m_cSETTING_SERVERPORT));
            Assert.Equal("127.0.0.1", (string)oSettings.FindValue(0, GobConstants.m_cSETTING_FILESERVERIP));
            Assert.Equal(8701L, (long)oSettings.FindValue(0, GobConstants.m_cSETTING_FILESERVERPORT));
        }

        [Fact]
        public void StarterShipsAreBuiltFromTheShippedTablesWithEveryModulePlaceableAndPictured()
        {
            EachStarterShip((oSession, oShip) =>
            {
                foreach (Chassis oChassis in oShip.Chasses.Values)
                {
                    Assert.True(DSResourceManager.GetGlobalInstance().IsTextureLoaded(oChassis.Texture), oChassis.Texture);
                    foreach (Module oModule in new ArrayList(oChassis.Modules.Values))
                    {
                        ArrayList oConflicts = null;

                        Assert.True(DSResourceManager.GetGlobalInstance().IsTextureLoaded(oModule.Texture_Editor), oModule.Texture_Editor);
                        oChassis.DelModule(oModule);
                        Assert.True(oChassis.CanModuleBePlaced(oModule, oModule.XOffset, oModule.YOffset, ref oConflicts),
                            oModule.Name + " on " + oChassis.Name);
                        oChassis.AddModule(oModule);
                    }
                }
            });
        }

        [Fact]
        public void EachStarterShipHasEnergyAndFliesWithUpHeld()
        {
            EachStarterShip((oSession, oShip) =>
            {
                Microsoft.DirectX.Vector2 vStart = oShip.Pos;

                oSession.Zones.Values[0].AddEntity(oSession, oShip, false);
                oShip.KeyProcess(oSession, Microsoft.DirectX.DirectInput.Key.UpArrow, true);
                for (int nFrame = 0; nFrame < 30; nFrame++)
                {
                    oShip.Advance(oSession, 1d / 30d);
                }
                Assert.True(oShip.GetPropertyTotal(enumEntProperties.Energy_MaxStorage) > 0, oShip.Chasses.Count + " chassis");
                Assert.True(oShip.GetPropertyTotal(enumEntProperties.Energy_CurrentStorage) > 0, oShip.Chasses.Count + " chassis");
                Assert.NotEqual(vStart, oShip.Pos);
            });
        }

        [Fact]
        public void UnassigningAChassisGivesTheProfileEachOfItsModules()
        {
            Profile oProfile = Globals.Inst().Profile;

            try
            {
                EachStarterShip((oSession, oShip) =>
                {
                    Chassis oChassis = oShip.Chasses.Values.Cast<Chassis>().OrderBy(o => o.Modules.Count).Last();
                    int nModules = oChassis.Modules.Count;

                    Globals.Inst().Profile = new Profile();
                    oChassis.UnAssign();
                    Assert.True(nModules > 1);
                    Assert.Equal(new[] { 0, nModules }, new[] { oChassis.Modules.Count, Globals.Inst().Profile.UnassignedModules.Count });
                });
            }
            finally
            {
                Globals.Inst().Profile = oProfile;
            }
        }

        [Fact]
        public void AnExplodingShotIsGoneAfterItsTenExplosionFrames()
        {
            EachStarterShip((oSession, oShip) =>
            {
                Zone oZone = oSession.Zones.Values[0];
                Projectile oShot = new Projectile();

                oZone.AddEntity(oSession, oShip, false);
                oShot.OwnerSocketID = oShip.OwnerSocketID + 1;
                oShot.ExplodingDamage = 50;
                oShot.Pos = oShip.Pos;
                oZone.AddEntity(oSession, oShot, false);
                oShot.Collision(oSession, oShip, 1d / 30d, new RegionPoint(oShip.Pos));
                for (int nFrame = 0; nFrame < 30 && oZone.Entitys.ContainsKey(oShot.PKey); nFrame++)
                {
                    oShot.Advance(oSession, 1d / 30d);
                }
                Assert.False(oZone.Entitys.ContainsKey(oShot.PKey));
            });
        }

        [Fact]
        public void AModuleWithFixedDamageReductionTakesTheRestOfAHit()
        {
            EachStarterShip((oSession, oShip) =>
            {
                Module oModule = (Module)oShip.Chasses.Values.Cast<Chassis>().First(o => o.Modules.Count > 0).Modules.GetByIndex(0);

                oModule.FixedDamageRedux = 1;
                oModule.PercentDamageRedux = 0;
                oModule.StructurePoints = 20;
                oModule.DealDamage(10, null);
                Assert.Equal(11, oModule.StructurePoints);
            });
        }

        /// <summary>
        /// Checks starter ships from a server session on the shipped gob (it spawns its zones with
        /// Shagots and Vux built on generic modules 0 and 1) until both kinds have been checked:
        /// the basic fighter has 5 chassis and the advanced one 6; each is picked at random.
        /// </summary>
        private static void EachStarterShip(Action<Session, ComplexEntity> oCheck)
        {
            bool[] baSeen = new bool[2];
            Session oSession;

            Assert.NotNull(ShippedGob);
            Globals.Inst().IAmTheServer = true;
            if (Globals.Inst().GameEngine == null)
            {
                Globals.Inst().GameEngine = new DSGameEngine(null);
                Globals.Inst().GameEngine.DirectPlay = new DSNetworkBuffered();
            }
            if (Globals.Inst().PrimaryKey == null)
            {
                Globals.Inst().PrimaryKey = new DSNetPrimaryKeyGenerator(1);
            }
            oSession = new Session();
            for (int n = 0; n < 60 && !(baSeen[0] && baSeen[1]); n++)
            {
                ComplexEntity oShip = oSession.GetStarterShip();

                baSeen[oShip.Chasses.Count - 5] = true;
                oCheck(oSession, oShip);
            }
            Assert.Equal(new[] { true, true }, baSeen);
        }
    }
}
