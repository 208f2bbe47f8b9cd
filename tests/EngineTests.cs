using System;
using System.Collections;
using System.Drawing;
using System.IO;
using IxtaLia;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace StellarLanes.Tests
{
    /// <summary>
    /// The engine library: serialization, keys, forms with their controls, the app path.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void SerializeRoundTripsNestedValuesAsStringAndBytes()
        {
            DSSerialize oInner = new DSSerialize();
            oInner.Set(0, "inner");
            oInner.Set(1, -12345678901L);
            oInner.Set(2, 0);
            oInner.Set(3, true);
            oInner.Set(4, "Ω, then more");
            ArrayList oList = new ArrayList();
            oList.Add(-6.75);
            oList.Add(1.5f);
            oList.Add("");
            DSSerialize oOuter = new DSSerialize(3);
            oOuter.Set(0, "Hello");
            oOuter.Set(1, oInner);
            oOuter.Set(2, oList);
            oOuter.Set(4, "after a gap");

            DSSerialize oFromString = new DSSerialize(oOuter.Serialize());
            DSSerialize oFromBytes = new DSSerialize();
            oFromBytes.DeSerializeFromByteArray(oOuter.SerializeToByteArray(3));

            foreach (DSSerialize oRead in new DSSerialize[] { oFromString, oFromBytes })
            {
                DSSerialize oReadInner = (DSSerialize)oRead.Get(1);
                Assert.Equal(3, oRead.Version);
                Assert.Equal("Hello", oRead.GetString(0));
                Assert.Equal("inner", oReadInner.GetString(0));
                Assert.Equal(-12345678901L, oReadInner.GetLong(1));
                Assert.Equal(0, oReadInner.GetInt(2));
                Assert.True(oReadInner.GetBool(3));
                Assert.Equal("Ω, then more", oReadInner.GetString(4));
                Assert.Equal(new object[] { -6.75, 1.5f, "" }, oRead.GetList(2).ToArray());
                Assert.Null(oRead.Get(3));
                Assert.Equal("after a gap", oRead.GetString(4));
            }
        }

        [Fact]
        public void SortedListsKeepKeysWithoutValuesAndGobTablesTheirBorderStretch()
        {
            DSSortedList oList = new DSSortedList();
            DSSortedList oListCopy = new DSSortedList();
            DSGobTable oTable = new DSGobTable();
            DSGobTable oTableCopy = new DSGobTable();

            oList.Add("key only");
            oList.Add("valued", 5);
            oListCopy.DeSerialize(oList.Serialize());
            Assert.Equal(new object[] { "key only", "valued" }, new ArrayList(oListCopy.Keys).ToArray());
            Assert.Equal(new object[] { null, 5 }, new ArrayList(oListCopy.Values).ToArray());

            oTable.TableType = enumTableType.Border;
            oTable.BorderFillStretch = true;
            oTableCopy.DeSerialize(oTable.Serialize());
            Assert.True(oTableCopy.BorderFillStretch);
        }

        [Fact]
        public void CompiledScriptsRunByKeyAndClassOnAnInstanceAndWithoutAKey()
        {
            // Add counts in the domain's data, so each compiled copy adds to the same total.
            const string sCode = "namespace Scripts { public class Counter { private int m_nUnused; " +
                "public static void Add(int n) { System.AppDomain.CurrentDomain.SetData(\"DSCompilerTotal\", (int)(System.AppDomain.CurrentDomain.GetData(\"DSCompilerTotal\") ?? 0) + n); } " +
                "public void AddTwice(int n) { Add(2 * n); } } }";
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.CSharp);
            DSCompiler oKeyless = new DSCompiler(DSCompiler.Languages.CSharp);
            System.CodeDom.Compiler.CompilerErrorCollection oErrors = null;

            AppDomain.CurrentDomain.SetData("DSCompilerTotal", 0);
            // the unused field is a warning, not an error
            Assert.True(oCompiler.Compile("Script", sCode, ref oErrors));
            Assert.True(oCompiler.Execute("Script", null, "Scripts.Counter", "Add", new object[] { 1 }));
            Assert.True(oCompiler.ExecuteMethod("Script", oCompiler.GetClassInstance("Script", "Scripts.Counter"), "AddTwice", new object[] { 10 }));
            Assert.True(oKeyless.Compile(sCode, ref oErrors));
            Assert.True(oKeyless.ExecuteStaticMethod("Scripts.Counter", "Add", new object[] { 100 }));
            Assert.Equal(121, AppDomain.CurrentDomain.GetData("DSCompilerTotal"));
        }

        [Fact]
        public void PrimaryKeysAreDistinctAndComparedByValue()
        {
            DSNetPrimaryKeyGenerator oGenerator = new DSNetPrimaryKeyGenerator(5);
            DSNetPKey oFirst = oGenerator.GetNewPrimarykey();
            DSNetPKey oSecond = oGenerator.GetNewPrimarykey();
            DSNetPKey oCopy = new DSNetPKey(-1, -1);
            oCopy.DeSerialize(oSecond.Serialize());

            Assert.NotEqual(oFirst.ToString(), oSecond.ToString());
            Assert.Equal("5,1", oSecond.ToString());
            Assert.True(oCopy == oSecond);
            Assert.True(oFirst != oSecond);
            Assert.Equal("0,0", new DSNetPrimaryKeyGenerator(DSNetPrimaryKeyGenerator.Empty).GetNewPrimarykey().ToString());
        }

        [Fact]
        public void OptionsFormWithSliderAndComboBoxIsSavedLoadedAndUsed()
        {
            string sFile = Path.GetTempFileName();
            DSForms oForms = new DSForms(null, null);
            DSForm oForm = oForms.Add("frmOptions", new Vector2(40, 50), new Vector2(300, 200), false);
            oForm.AddControl_Slider("sldVolume", new Point(10, 30), new Vector2(200, 20)).SetRange(80, 100);
            ((DSSlider)oForm.GetControl("sldVolume")).Value = 90;
            oForm.AddControl_ComboBox("cmbResolution", new Point(10, 60), new Vector2(200, 20), "");
            oForms.SaveToFile(sFile, false);

            DSForms oLoaded = new DSForms(null, null);
            oLoaded.LoadFromFile(sFile);
            File.Delete(sFile);
            oForm = oLoaded.GetForm("frmOptions");
            oForm.Visible = true;
            DSSlider oSlider = (DSSlider)oForm.GetControl("sldVolume");
            DSComboBox oCombo = (DSComboBox)oForm.GetControl("cmbResolution");
            Assert.Equal(90, oSlider.Value);
            Assert.Equal(new Point(10, 60), oCombo.Location);

            // Only the user's changes raise the events, as the client's Options menu needs.
            int nSliderEvents = 0;
            int nComboEvents = 0;
            oSlider.ValueChanged += delegate { nSliderEvents++; };
            oCombo.Changed += delegate { nComboEvents++; };
            oSlider.Value = 0;
            oCombo.AddItem("1024 x 768", "1024x768");
            oCombo.AddItem("800 x 600", "800x600");
            oCombo.AddItem("640 x 480", "640x480");
            oCombo.SetSelectedByData("640x480");
            Assert.Equal(80, oSlider.Value);
            Assert.Equal("640x480", oCombo.GetSelectedData());
            Assert.Equal(0, nSliderEvents + nComboEvents);

            // A press at the slider's right end gives its maximum; a press on the box opens the
            // list and a press on its second row (rows are 14 high below the box) picks it.
            ClickForm(oForm, 200, 40);
            ClickForm(oForm, 50, 70);
            ClickForm(oForm, 50, 80 + 14 + 5);
            Assert.Equal(100, oSlider.Value);
            Assert.Equal("800x600", oCombo.GetSelectedData());
            Assert.Equal(1, nSliderEvents);
            Assert.Equal(1, nComboEvents);
        }

        private static void ClickForm(DSForm oForm, float fX, float fY)
        {
            oForm.OnMouseDown(new Vector2(fX, fY), 0);
            oForm.OnMouseUp(new Vector2(fX, fY), 0);
        }

        [Fact]
        public void ShortListsScrollBarStaysOnTheFirstRowAndRowsGoingKeepTheListsSelection()
        {
            DSForms oForms = new DSForms(null, null);
            DSForm oForm = oForms.Add("frmLobby", new Vector2(40, 50), new Vector2(300, 200), false);
            DSVertScrollBar oBar = new DSVertScrollBar(oForms, oForm);
            oBar.Location = new Point(180, 10);
            oBar.Size = new Vector2(20, 100);
            oBar.PageSize = 10;
            oBar.SetTrackRange(0, 2);
            // The down arrow, then the track below the thumb.
            oBar.OnMouseDown(new Vector2(10, 90), 0);
            Assert.Equal(0, oBar.TrackPosition);
            oBar.OnMouseDown(new Vector2(10, 50), 0);
            Assert.Equal(0, oBar.TrackPosition);

            // Players leave the lobby: the chosen row stays chosen, and a later click is taken.
            DSListBox oList = oForm.AddControl_ListBox("lstUsers", new Point(10, 30), new Vector2(200, 100), ListBoxStyle.SingleSelection);
            foreach (string sName in new[] { "Ann", "Bob", "Cy", "Dee", "Eve", "Fay" })
                oList.AddItem(sName, null);
            oList.OnKeyDown(Key.End, new bool[256]);
            oList.OnKeyDown(Key.Up, new bool[256]);
            oList.RemoveAt(0);
            Assert.Equal("Eve", oList.GetSelectedItem().ItemText);
            oList.RemoveAt(4);
            oList.RemoveAt(3);
            oList.OnMouseDown(new Vector2(20, 90), 0);
            oList.OnMouseUp(new Vector2(20, 90), 0);
            Assert.Equal("Dee", oList.GetSelectedItem().ItemText);
        }

        [Fact]
        public void SoundsPlayOnFreeBuffersUpToTheirLimit()
        {
            // One second of 8-bit mono wave at 100 bytes a second.
            MemoryStream oWave = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oWave);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            oWriter.Write(36 + 100);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            oWriter.Write(16);
            oWriter.Write((short)1);
            oWriter.Write((short)1);
            oWriter.Write(100);
            oWriter.Write(100);
            oWriter.Write((short)1);
            oWriter.Write((short)8);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            oWriter.Write(100);
            oWriter.Write(new byte[100]);
            DSResourceManager.GetGlobalInstance().LoadSound("EngineTests_One", new MemoryStream(oWave.ToArray()), 1L, 0);
            DSResourceManager.GetGlobalInstance().LoadSound("EngineTests_Many", new MemoryStream(oWave.ToArray()), -1L, 0);
            DSSoundWrapper oSound = new DSSoundWrapper(new System.Windows.Forms.Control());

            Assert.Equal(-1, oSound.PlaySound("EngineTests_NotLoaded"));
            Assert.Equal(0, oSound.PlaySound("EngineTests_Many"));
            Assert.Equal(1, oSound.PlaySound("EngineTests_Many"));
            Assert.Equal(0, oSound.PlaySound("EngineTests_One"));
            Assert.Equal(0, oSound.PlaySound("EngineTests_One"));
            Assert.True(oSound.SoundIsStillPlaying("EngineTests_One", 0));
            oSound.StopPlayingSound("EngineTests_One", 0);
            Assert.False(oSound.SoundIsStillPlaying("EngineTests_One", 0));
            oSound.Muted = true;
            Assert.Equal(-1, oSound.PlaySound("EngineTests_One"));
        }

        [Fact]
        public void DevelopmentAppPathIsTheExeFolderWithEitherSlash()
        {
            string sExe = Environment.GetCommandLineArgs()[0];

            Assert.Equal(Path.GetDirectoryName(sExe) + "\\", DSMisc.GetDevelopmentAppPath());
        }
    }
}
