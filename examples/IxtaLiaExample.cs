using System;
using System.CodeDom.Compiler;
using System.Data;
using System.IO;
using IxtaLia;

namespace IxtaLiaExample
{
    /// <summary>
    /// Runs once each engine library call that neither program makes, on input made here, and prints
    /// what came back.
    /// </summary>
    public class Program
    {
        #region Script

        private const string m_cSCRIPT =
            "public class Script\n" +
            "{\n" +
            "    public int m_nBase = 40;\n" +
            "    public static void Add(int a, int b) { System.Console.WriteLine(\"  static Script.Add(2, 3) printed \" + (a + b)); }\n" +
            "    public void AddBase(int a) { System.Console.WriteLine(\"  instance AddBase(2) printed \" + (m_nBase + a)); }\n" +
            "}\n";

        #endregion

        public static void Main(string[] args)
        {
            string sDir = Path.Combine(Path.GetTempPath(), "IxtaLiaExample");
            Directory.CreateDirectory(sDir);

            Compiler();
            IniFile(Path.Combine(sDir, "example.ini"));
            GobFile(Path.Combine(sDir, "example.gob"));
            MemoryDebugFile(Path.Combine(sDir, "example.log"));
            DataBase(Path.Combine(sDir, "example.mdb"));
        }

        #region DSCompiler

        private static void Compiler()
        {
            CompilerErrorCollection oErrors = null;
            DSCompiler oCompiler = new DSCompiler(DSCompiler.Languages.CSharp);

            Console.WriteLine("DSCompiler (C#)");
            Console.WriteLine("  Compile: " + oCompiler.Compile("Script", m_cSCRIPT, ref oErrors));
            object oInstance = oCompiler.GetClassInstance("Script", "Script");
            Console.WriteLine("  GetClassInstance: " + oInstance.GetType().Name);
            Console.WriteLine("  ExecuteStaticMethod: " + oCompiler.ExecuteStaticMethod("Script", "Script", "Add", new object[] { 2, 3 }));
            Console.WriteLine("  ExecuteMethod: " + oCompiler.ExecuteMethod("Script", oInstance, "AddBase", new object[] { 2 }));
            Console.WriteLine("  Compile of a broken script: " + oCompiler.Compile("Broken", "public class Broken { int x = ; }", ref oErrors));
            for (Exception oEx = DSCompiler.ConvertCompileErrorsToExceptions(oErrors); oEx != null; oEx = oEx.InnerException)
            {
                Console.WriteLine("    " + oEx.Message);
            }
        }

        #endregion

        #region DSINIFile and DSGobFile

        private static void IniFile(string sFileName)
        {
            DSINIFile oIni = new DSINIFile();
            oIni.AddKey("Player", "Ixta");
            DSSortedList oShip = oIni.AddCluster("Ships");
            oIni.AddKey(oIni.AddCluster(oShip, "Scout"), "Speed", "12");
            oIni.SaveINIFile(sFileName);

            DSINIFile oLoaded = new DSINIFile();
            oLoaded.OpenINIFile(sFileName);
            Console.WriteLine("DSINIFile (" + sFileName + ")");
            Console.WriteLine("  Player = " + oLoaded.GetValueForKey("Player"));
            Console.WriteLine("  Ships [Scout] Speed = " + oLoaded.GetValueForKey(oLoaded.GetClusterForKey("Ships", "Scout"), "Speed"));
        }

        private static void GobFile(string sFileName)
        {
            DSGobTable oTable = new DSGobTable();
            oTable.TableName = "Ships";
            oTable.TableType = enumTableType.DataTable;
            oTable.AddColumn("Name");
            oTable.AddColumn("Speed", typeof(int));
            oTable.AddRow();
            oTable.SetData("Name", 0, "Scout");
            oTable.SetData("Speed", 0, 12);
            DSGobFile oGob = new DSGobFile();
            oGob.AddTable(oTable);
            oGob.SaveGobFile(sFileName);

            DSGobFile oLoaded = new DSGobFile();
            oLoaded.LoadGobFile(sFileName);
            Console.WriteLine("DSGobFile (" + sFileName + ")");
            Console.WriteLine("  Ships: Speed of Scout = " + oLoaded.FindValue("Ships", "Name", "Scout", "Speed"));
        }

        #endregion

        #region DSMemoryDebugFile

        private static void MemoryDebugFile(string sFileName)
        {
            DSMemoryDebugFile oDebug = new DSMemoryDebugFile();
            oDebug.WriteToDebugFile("first entry");
            oDebug.WriteToDebugFile(true, 1, "indented entry");
            oDebug.WriteToDebugFile(true, false, 0, "entry without a time stamp");
            oDebug.WriteToDebugFile(false, "dropped entry");
            File.Delete(sFileName);
            oDebug.DumpToFile(sFileName);
            Console.WriteLine("DSMemoryDebugFile (" + sFileName + ")");
            foreach (string sLine in File.ReadAllLines(sFileName))
            {
                Console.WriteLine("  " + sLine);
            }
        }

        #endregion

        #region DB

        private static void DataBase(string sFileName)
        {
            // Jet OLEDB (and under Mono OleDb itself) is missing here, so both providers fail and OpenDB
            // answers false.
            Console.WriteLine("DB");
            Console.WriteLine("  OpenDB(" + sFileName + "): " + new DB().OpenDB(sFileName));
        }

        #endregion
    }
}
