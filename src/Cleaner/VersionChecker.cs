/*
 * Compares the version in the local trash.xml with the version in a remote XML document, and
 * creates an empty local definitions file when none exists. NewVersionAvailable runs the
 * comparison on every read. The remote read also fills DownloadURL, so callers must read that
 * property before using the URL.
 */
using System;
using System.Xml;
using System.IO;

namespace CleanupAssistantClasses.Cleaner
{
    public class VersionChecker
    {
        /// <summary>
        /// Each read repeats the file and network check; assignments are ignored.
        /// </summary>
        public bool NewVersionAvailable
        {
            get { return CheckIfNewVersion(); }
            set { }
        }
        public string DownloadURL;

        /// <summary>
        /// Returns true only when the local file exists and the remote version is greater: local 5
        /// and remote 7 give true, while equal values give false. A failure before the remote
        /// version is parsed leaves InternetVersion at 0, so the result is false for any
        /// non-negative local version.
        /// </summary>
        public bool CheckIfNewVersion()
        {
            string DataPath;
            bool Result;
            long LocalVersion = 0;
            long InternetVersion = 0;

            Result = false;
            DataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\trash.xml";
            if (File.Exists(DataPath))
            {
                XmlDocument ConfigFile = new XmlDocument();
                XmlTextReader Reader = new XmlTextReader(DataPath);
                Reader.DtdProcessing = DtdProcessing.Ignore;
                try
                {
                    ConfigFile.Load(Reader);
                }
                finally
                {
                    Reader.Close();
                }
                XmlNode RootNode = ConfigFile.DocumentElement;
                XmlNode VersionNode = RootNode.SelectSingleNode("descendant::version");
                // The local version must be numeric and within int range; otherwise
                // Convert.ToInt32 throws out of this method, because this parse sits outside the
                // try below.
                LocalVersion = Convert.ToInt32(VersionNode.InnerText.Trim());

                try
                {
                    XmlDocument WebConfigFile = new XmlDocument();
                    XmlTextReader WebReader = new XmlTextReader("http://updates.example/definitions/trashver.xml");
                    WebReader.DtdProcessing = DtdProcessing.Ignore;
                    try
                    {
                        WebConfigFile.Load(WebReader);
                    }
                    finally
                    {
                        WebReader.Close();
                    }
                    XmlNode WebRootNode = WebConfigFile.DocumentElement;
                    XmlNode WebVersionNode = WebRootNode.SelectSingleNode("descendant::version");
                    InternetVersion = Convert.ToInt32(WebVersionNode.InnerText.Trim());
                    XmlNode WebDownloadNode = WebRootNode.SelectSingleNode("descendant::download1");
                    // The download address comes from the download1 element of the same remote
                    // document.
                    DownloadURL = WebDownloadNode.InnerText.Trim();
                }
                catch (Exception)
                {
                }

                if (InternetVersion > LocalVersion)
                {
                    Result = true;
                }                
            }
            return Result;
        }

        /// <summary>
        /// Creates the CleanupAssistant folder and, only if trash.xml is missing, a seed file with
        /// a fixed version number and empty groups and items, which LoadFromDisk reads as empty
        /// lists. An existing file is never touched, and any I/O error is swallowed.
        /// </summary>
        public void CheckForDefinitions()
        {
            string DataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\trash.xml";
            string DataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant";            

            try
            {
                if (!Directory.Exists(DataDir))
                {
                    Directory.CreateDirectory(DataDir);
                }
                if (!File.Exists(DataPath))
                {
                    TextWriter SaveFile;
                    SaveFile = new StreamWriter(DataPath);
                    SaveFile.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>");
                    SaveFile.WriteLine("<trash>");
                    SaveFile.WriteLine("<version>2007010101</version>");
                    SaveFile.WriteLine("<groups></groups>");
                    SaveFile.WriteLine("<items></items>");
                    SaveFile.WriteLine("</trash>");
                    SaveFile.Flush();
                    SaveFile.Close();                    
                }
            }
            catch(Exception)
            {
            }
        }        
    }
}
