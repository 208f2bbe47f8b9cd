using System;
using System.IO;
using System.Reflection;
using BribeBex.StellarLanes.Client;
using BribeBex.StellarLanes.SharedDLL;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The client's window (frmMain) started as Main and the engine start it, its menus from the
    /// shipped game data, clicked and typed into through the engine's forms. Its files go where the
    /// client keeps them (DSMisc.GetDevelopmentAppPath, the test host's folder here) and are
    /// removed again.
    /// </summary>
    [Collection("Game data")]
    public class ClientTests
    {
        private static readonly Lazy<frmMain> m_oClient = new Lazy<frmMain>(() =>
        {
            frmMain oClient = new frmMain();
            // The shipped Forms File (a stream another reader may have closed).
            Stream oFormsFile = new MemoryStream(GameDataTests.ShippedGob.GetTable(GobConstants.m_cTABLE_FORMS).File.ToArray());

            // Main's engine and DSGameEngine.Run's start, then what LoadingGOBThread does with the gob.
            oClient.DSGameEngine = new DSGameEngine(oClient, "", false);
            oClient.SetDeviceSettings(null, null);
            Call(oClient.DSGameEngine, "InitializeDevices");
            oClient.SetRenderStates(null, null);
            oClient.OneTimeSceneInitialization(null, null);
            oClient.DSGameEngine.Forms.LoadFromStream(oFormsFile);
            Call(oClient, "InitMenuEvents");
            Call(oClient, "frmMain_Load", null, EventArgs.Empty);
            Form(oClient, MenuConstants.m_cMENU_MAIN).Visible = true;
            return oClient;
        });

        [Fact]
        public void NewProfileIsSavedAndListedAgain()
        {
            Profile oProfile = new Profile();
            oProfile.Name = "test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                Click(MenuConstants.m_cMENU_MAIN, "cmdJoinGame");
                Click(MenuConstants.m_cMENU_SELPROFILE, "cmdCreateNew");
                DSButton oCreate = (DSButton)Form(MenuConstants.m_cMENU_NEWPROFILE).GetControl("cmdCreate");
                Assert.False(oCreate.Enabled);
                Type(MenuConstants.m_cMENU_NEWPROFILE, "txtProfileName", oProfile.Name);
                Assert.True(oCreate.Enabled);
                Click(MenuConstants.m_cMENU_NEWPROFILE, "cmdCreate");

                Assert.True(File.Exists(oProfile.GetFileName()));
                Assert.False(Form(MenuConstants.m_cMENU_NEWPROFILE).Visible);
                Assert.True(Listed(oProfile.Name));

                // Coming back to the list reads the profiles from their files again.
                Click(MenuConstants.m_cMENU_SELPROFILE, "cmdCancel");
                Click(MenuConstants.m_cMENU_MAIN, "cmdJoinGame");
                Assert.True(Listed(oProfile.Name));
                Click(MenuConstants.m_cMENU_SELPROFILE, "cmdCancel");
            }
            finally
            {
                File.Delete(oProfile.GetFileName());
                File.Delete(oProfile.GetTempFileName());
            }
        }

        [Fact]
        public void OptionsAreWrittenToTheIniOnApplyAndCancelReadsThemBack()
        {
            string sIni = DSMisc.GetDevelopmentAppPath() + INIFileConstants.m_cINIFILENAME;
            DSForm oOptions = Form(MenuConstants.m_cMENU_OPTIONS);
            DSCheckBox oMute = (DSCheckBox)oOptions.GetControl("chkMute");
            DSComboBox oResolution = (DSComboBox)oOptions.GetControl("cmbResolution");
            try
            {
                OpenOptions();
                Click(MenuConstants.m_cMENU_OPTIONS, "chkMute");
                Click(MenuConstants.m_cMENU_OPTIONS, "chkFullScreen");
                // Opened and closed, then a key down from 800 x 600.
                Click(MenuConstants.m_cMENU_OPTIONS, "cmbResolution");
                Click(MenuConstants.m_cMENU_OPTIONS, "cmbResolution");
                Press(MenuConstants.m_cMENU_OPTIONS, Key.Down);
                Click(MenuConstants.m_cMENU_OPTIONS, "cmdSave");

                Assert.Contains("FullScreen,True", File.ReadAllLines(sIni));
                Assert.Contains("Muted,True", File.ReadAllLines(sIni));
                Assert.Contains("Resolution,640x480", File.ReadAllLines(sIni));
                Assert.True(m_oClient.Value.DSGameEngine.DirectSound.Muted);

                // Changes left with Cancel are taken back from the ini.
                OpenOptions();
                Click(MenuConstants.m_cMENU_OPTIONS, "chkMute");
                Assert.False(m_oClient.Value.DSGameEngine.DirectSound.Muted);
                Click(MenuConstants.m_cMENU_OPTIONS, "cmdCancel");
                Assert.True(m_oClient.Value.DSGameEngine.DirectSound.Muted);
                Click(MenuConstants.m_cMENU_MAIN, "cmdOptions");
                Assert.True(oMute.IsChecked);
                Assert.Equal("640x480", oResolution.GetSelectedData());
                Click(MenuConstants.m_cMENU_OPTIONS, "cmdCancel");
            }
            finally
            {
                File.Delete(sIni);
            }
        }

        [Fact]
        public void TheMainMenuStaysOnScreenAfterIPCancelsConnectNeedsAnIPAndARefusedConnectEndsOnTheMainMenu()
        {
            System.Windows.Forms.Timer oAnswer = new System.Windows.Forms.Timer();
            bool bAnswered = false;
            DSForm oMain = Form(MenuConstants.m_cMENU_MAIN);
            Profile oProfile = new Profile();
            oProfile.Name = "test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            oProfile.SaveToFile(true);
            try
            {
                // Five times back to the main menu with the IP form's Cancel, then on to the IP form.
                for (int nReturn = 0; ; nReturn++)
                {
                    Click(MenuConstants.m_cMENU_MAIN, "cmdJoinGame");
                    // Down the list to the profile, then Select.
                    DSListBox oList = (DSListBox)Form(MenuConstants.m_cMENU_SELPROFILE).GetControl("lstProfiles");
                    Click(MenuConstants.m_cMENU_SELPROFILE, "lstProfiles");
                    for (int i = 0; i < oList.NumberItems && !Listed(oProfile.Name, true); i++)
                    {
                        Press(MenuConstants.m_cMENU_SELPROFILE, Key.Down);
                    }
                    Click(MenuConstants.m_cMENU_SELPROFILE, "cmdSelect");
                    if (nReturn == 5)
                    {
                        break;
                    }
                    Click(MenuConstants.m_cMENU_ENTERIP, "cmdCancel");
                    Assert.InRange(oMain.Bottom, 0, m_oClient.Value.DSGameEngine.ScreenHeight);
                }

                DSButton oConnect = (DSButton)Form(MenuConstants.m_cMENU_ENTERIP).GetControl("cmdConnect");
                Assert.True(Form(MenuConstants.m_cMENU_ENTERIP).Visible);
                Assert.False(oConnect.Enabled);
                Type(MenuConstants.m_cMENU_ENTERIP, "txtIP", "1");
                Assert.True(oConnect.Enabled);
                Press(MenuConstants.m_cMENU_ENTERIP, Key.BackSpace);
                Assert.False(oConnect.Enabled);

                // No server listens on 127.0.0.2: the join comes back refused, and the user answers
                // the "Connect failed" box with OK.
                oAnswer.Interval = 200;
                oAnswer.Tick += (o, e) =>
                {
                    foreach (System.Windows.Forms.Form oBox in System.Windows.Forms.Application.OpenForms)
                    {
                        if (oBox.Modal)
                        {
                            bAnswered = true;
                            oBox.Close();
                            return;
                        }
                    }
                };
                Type(MenuConstants.m_cMENU_ENTERIP, "txtIP", "127.0.0.2");
                Click(MenuConstants.m_cMENU_ENTERIP, "cmdConnect");
                Assert.True(Form(MenuConstants.m_cMENU_WAITTOCONNECT).Visible);
                oAnswer.Start();
                for (DateTime dtStart = DateTime.Now; !bAnswered && (DateTime.Now - dtStart).TotalSeconds < 10d; )
                {
                    // What the engine does each frame.
                    m_oClient.Value.DSGameEngine.DirectPlay.ProccessBufferedEvents();
                    System.Windows.Forms.Application.DoEvents();
                }
                oAnswer.Stop();
                Assert.True(bAnswered);
                Assert.False(Form(MenuConstants.m_cMENU_WAITTOCONNECT).Visible);
                Assert.True(oMain.Visible);
                Assert.InRange(oMain.Bottom, 0, m_oClient.Value.DSGameEngine.ScreenHeight);
            }
            finally
            {
                File.Delete(oProfile.GetFileName());
                File.Delete(oProfile.GetTempFileName());
            }
        }

        /// <summary>
        /// Opening the options sets the volume slider, and the mute box ignores a click within 0.1 s
        /// of a volume change: a user's click comes later.
        /// </summary>
        private static void OpenOptions()
        {
            Click(MenuConstants.m_cMENU_MAIN, "cmdOptions");
            System.Threading.Thread.Sleep(150);
        }

        private static void Call(object oTarget, string sMethod, params object[] oaArgs)
        {
            oTarget.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oTarget, oaArgs);
        }

        private static DSForm Form(frmMain oClient, string sName)
        {
            return oClient.DSGameEngine.Forms.GetForm(sName);
        }

        private static DSForm Form(string sName)
        {
            return Form(m_oClient.Value, sName);
        }

        /// <summary>
        /// A press and release in the middle of the control, on its visible form.
        /// </summary>
        private static void Click(string sForm, string sControl)
        {
            DSForm oForm = Form(sForm);
            DSBaseControl oControl = oForm.GetControl(sControl);
            Vector2 vAt = new Vector2(oControl.Location.X + oControl.Size.X / 2, oControl.Location.Y + oControl.Size.Y / 2);

            Assert.True(oForm.Visible, sForm + " is not shown");
            oForm.OnMouseDown(vAt, 0);
            oForm.OnMouseUp(vAt, 0);
        }

        /// <summary>
        /// Clicks the box and types lower-case letters, digits and periods into it (keys without Shift).
        /// </summary>
        private static void Type(string sForm, string sControl, string sText)
        {
            Click(sForm, sControl);
            foreach (char c in sText.ToUpper())
            {
                Press(sForm, c == '.' ? Key.Period : (Key)Enum.Parse(typeof(Key), char.IsDigit(c) ? "D" + c : c.ToString()));
            }
            Assert.Equal(sText, ((DSEditBox)Form(sForm).GetControl(sControl)).Text);
        }

        private static void Press(string sForm, Key oKey)
        {
            bool[] baState = new bool[256];

            baState[(int)oKey] = true;
            Form(sForm).OnKeyDown(oKey, baState);
            baState[(int)oKey] = false;
            Form(sForm).OnKeyUp(oKey, baState);
        }

        /// <summary>
        /// Whether the profile list holds the name (as its selected row).
        /// </summary>
        private static bool Listed(string sName, bool bSelected = false)
        {
            DSListBox oList = (DSListBox)Form(MenuConstants.m_cMENU_SELPROFILE).GetControl("lstProfiles");

            for (int i = 0; i < oList.NumberItems; i++)
            {
                if (oList.GetByIndex(i).ItemText == sName && (!bSelected || oList.GetSelectedIndex() == i))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
