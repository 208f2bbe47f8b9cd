using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaLia;

namespace IxtaLiaExample
{
    /// <summary>
    /// Hosted through a named pipe by the example's second process.
    /// </summary>
    [Serializable]
    public class PipeData
    {
        public string m_sText = "";
        public int m_nValue = 0;
    }

    /// <summary>
    /// Runs once each engine library call that neither program makes, on input made here, and prints
    /// what came back. Started with arguments ("pipe NAME", "node INIFILE PORT") it is the second
    /// process the pipe and the network need: it hosts, prints "ready" and runs until its input closes.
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
            if (args.Length > 0)
            {
                Peer(args);
                return;
            }

            string sDir = Path.Combine(Path.GetTempPath(), "IxtaLiaExample");
            Directory.CreateDirectory(sDir);

            Compiler();
            IniFile(Path.Combine(sDir, "example.ini"));
            GobFile(Path.Combine(sDir, "example.gob"));
            MemoryDebugFile(Path.Combine(sDir, "example.log"));
            DataBase(Path.Combine(sDir, "example.mdb"));
            NamedPipe();
            SelfMappingNetwork(sDir);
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

        #region DSNamedPipe and DSSelfMappingNetwork

        private static void Peer(string[] args)
        {
            if (args[0] == "pipe")
            {
                new DSNamedPipe().SetPipe(args[1], (object)new PipeData { m_sText = "hosted by process " + Process.GetCurrentProcess().Id, m_nValue = 42 });
            }
            else
            {
                StartNode(args[1], "A", Convert.ToInt32(args[2]));
            }
            Console.WriteLine("ready");
            Console.In.ReadToEnd();
        }

        /// <summary>
        /// Starts this program again with the arguments and waits for its "ready".
        /// </summary>
        private static Process StartPeer(string sArgs)
        {
            ProcessStartInfo oInfo = new ProcessStartInfo(typeof(Program).Assembly.Location, sArgs);
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardInput = true;
            oInfo.RedirectStandardOutput = true;
            Process oPeer = Process.Start(oInfo);
            string sLine = oPeer.StandardOutput.ReadLine();
            while (sLine != null && sLine != "ready")
            {
                sLine = oPeer.StandardOutput.ReadLine();
            }
            return oPeer;
        }

        private static void StopPeer(Process oPeer)
        {
            oPeer.StandardInput.Close();
            oPeer.WaitForExit();
        }

        private static void NamedPipe()
        {
            string sPipeName = "IxtaLiaExample" + Process.GetCurrentProcess().Id;
            Process oPeer = StartPeer("pipe " + sPipeName);
            PipeData oData = (PipeData)new DSNamedPipe().GetPipe(sPipeName, typeof(PipeData));

            Console.WriteLine("DSNamedPipe (process " + Process.GetCurrentProcess().Id + " gets " + sPipeName + ")");
            Console.WriteLine("  m_sText = " + oData.m_sText + ", m_nValue = " + oData.m_nValue);
            StopPeer(oPeer);
            // the socket Mono's IPC channel leaves behind
            File.Delete(Path.Combine(Path.GetTempPath(), sPipeName));
        }

        private static DSSelfMappingNetwork StartNode(string sIniFile, string sName, int nPort)
        {
            DSSelfMappingNetwork oNode = new DSSelfMappingNetwork();
            File.Delete(sIniFile);
            oNode.LoadSettings(sIniFile);
            oNode.CreateNewUserForUs(sName, "127.0.0.1", nPort);
            oNode.LaunchNetwork();
            return oNode;
        }

        private static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return nPort;
        }

        private static void SelfMappingNetwork(string sDir)
        {
            int nPortA = FreePort();
            Process oPeer = StartPeer("node " + Path.Combine(sDir, "nodeA.ini") + " " + nPortA);
            DSSelfMappingNetwork oNode = StartNode(Path.Combine(sDir, "nodeB.ini"), "B", FreePort());
            DateTime dtStart = DateTime.Now;

            oNode.AddHookin("127.0.0.1", nPortA);
            while (oNode.KnownUsers.Count < 2 && (DateTime.Now - dtStart).TotalSeconds < 60)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("DSSelfMappingNetwork (node B on port " + oNode.MyUser.Port + " ties in node A on port " + nPortA + ")");
            for (int i = 0; i < oNode.KnownUsers.Count; i++)
            {
                User oUser = (User)oNode.KnownUsers.GetByIndex(i);
                Console.WriteLine("  " + oUser.Name + " " + oUser.IP + ":" + oUser.Port + " " + oUser.Status);
            }
            oNode.Dispose();
            StopPeer(oPeer);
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
