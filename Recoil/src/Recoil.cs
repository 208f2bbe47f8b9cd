using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BribeBex.StellarLanes.Recoil
{
    /// <summary>
    /// Swaps the files the client downloaded into place once the client lets go of them.
    /// FileDownloader.ReplaceExecutables starts it with "file" "download" pairs, then /d (delete each
    /// download once copied) and, to start the client again, /l: followed by the client's command line.
    /// </summary>
    public class Recoil
    {
        private const int m_cWAITMILLISECONDS = 250;

        public static void Main(string[] saArgs)
        {
            bool bDeleteDownloads = false;
            string sLaunchFile = null;
            string sLaunchArgs = "";
            int nPairs = 0;

            for (int i = 0; i < saArgs.Length; i++)
            {
                if (saArgs[i].ToLower() == "/d")
                {
                    bDeleteDownloads = true;
                }
                else if (saArgs[i].ToLower().StartsWith("/l:"))
                {
                    // The rest is the client's command line: its program, then its arguments.
                    sLaunchFile = saArgs[i].Substring(3);
                    for (i++; i < saArgs.Length; i++)
                    {
                        sLaunchArgs += "\"" + saArgs[i] + "\" ";
                    }
                }
                else
                {
                    saArgs[nPairs++] = saArgs[i];
                }
            }

            for (int i = 0; i + 1 < nPairs; i += 2)
            {
                SwapFile(saArgs[i], saArgs[i + 1], bDeleteDownloads);
            }

            if (sLaunchFile != null && sLaunchFile.Length > 0)
            {
                Process.Start(sLaunchFile, sLaunchArgs);
            }
        }

        /// <summary>
        /// Waits until the file can be removed (a running program's files are held on Windows), then puts
        /// the download in its place. Removing first also leaves a running program its own copy under Mono.
        /// </summary>
        private static void SwapFile(string sFilePath, string sDownloadPath, bool bDeleteDownload)
        {
            while (File.Exists(sFilePath))
            {
                try
                {
                    File.Delete(sFilePath);
                }
                catch (IOException)
                {
                    Thread.Sleep(m_cWAITMILLISECONDS);
                }
                catch (UnauthorizedAccessException)
                {
                    Thread.Sleep(m_cWAITMILLISECONDS);
                }
            }
            File.Copy(sDownloadPath, sFilePath);
            if (bDeleteDownload)
            {
                File.Delete(sDownloadPath);
            }
        }
    }
}
