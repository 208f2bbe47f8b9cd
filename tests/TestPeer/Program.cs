using System;
using System.Diagnostics;
using System.Reflection;
using IxtaLia;

namespace StellarLanes.Tests.Peer
{
    /// <summary>
    /// Hosted through a pipe: its method answers with the host's process id.
    /// </summary>
    public class PeerObject : MarshalByRefObject
    {
        public int GetProcessID()
        {
            return Process.GetCurrentProcess().Id;
        }
    }

    /// <summary>
    /// Hosted through a pipe by value.
    /// </summary>
    [Serializable]
    public class PeerData
    {
        public string m_sName = "";
        public int m_nValue = 0;
    }

    /// <summary>
    /// "pipe NAME" hosts a PeerObject on NAME and a PeerData on NAME + "Data"; "node INIFILE" runs a
    /// DSSelfMappingNetwork node and prints "user NAME STATUS ACTIVITY..." for each user it hears of.
    /// Prints "ready", then runs until its input closes.
    /// </summary>
    public class Program
    {
        public static void Main(string[] saArgs)
        {
            DSNamedPipe oPipe = new DSNamedPipe();
            DSSelfMappingNetwork oNode = new DSSelfMappingNetwork();

            if (saArgs[0] == "pipe")
            {
                oPipe.SetPipe(saArgs[1], new PeerObject());
                oPipe.SetPipe(saArgs[1] + "Data", (object)new PeerData { m_sName = "host data", m_nValue = 42 });
            }
            else
            {
                ShortenTimings(oNode);
                oNode.UpdateUserEvent += delegate(object oSender, EventArgs e)
                {
                    User oUser = ((DSSelfMappingNetwork.UpdateUserEventArgs)e).UserToUpdate;
                    string sLine = "user " + oUser.Name + " " + oUser.Status;

                    foreach (UserActivity oActivity in oUser.UserActivity.Values)
                        sLine += " " + oActivity.Desc;
                    Console.WriteLine(sLine);
                };
                oNode.LoadSettings(saArgs[1]);
                oNode.LaunchNetwork();
            }

            Console.WriteLine("ready");
            Console.In.ReadToEnd();
        }

        /// <summary>
        /// The network's cycle timings are fixed (seconds apart); tests run them a few times a second.
        /// </summary>
        public static void ShortenTimings(DSSelfMappingNetwork oNode)
        {
            foreach (string sField in new string[] { "m_nTiming_MidCycleDelay", "m_nTiming_CompletedCycleDelay", "m_nTiming_FailedCycleDelay", "m_nTiming_DelayBetweenHookinTries" })
                typeof(DSSelfMappingNetwork).GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(oNode, 200);
        }
    }
}
