using System;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;
using BRIRITOR.SelriLix.BRIRITORLogger;

namespace BRIRITOR.SelriLix.BackupService
{
    /// <summary>
    /// Open a backup document, read relevent information, then write to a BackupInfo object
    /// </summary>
    public class BackupReader
    {
        /// <summary>
        /// Holds the parsed backup file until GetBackup reads it.
        /// </summary>
        private XmlDocument _xDoc;

        //Public method to retrived a config value using the key:value element pair
        public string GetConfigPath(string Key)
        {
            return ConfigurationManager.AppSettings[Key];
        }

        //Constructor to load xml file
        public BackupReader(string Key)
        {
            _xDoc = new XmlDocument();
            _xDoc.XmlResolver = null;
            try
            {
                String path = Key;
                // A load error other than file-not-found is only logged, leaving an empty
                // document, so GetBackup then returns an empty list.
                _xDoc.Load(path);
            }
            catch (System.IO.FileNotFoundException fnf)
            {
                ServiceLogger.InsertErrorLog(fnf.Source.ToString(), "Unable to load backup.xml file");
                // Rethrown as a new exception, so only the message survives and the original stack
                // trace is lost.
                throw new System.IO.FileNotFoundException(fnf.Message); 
            }
            catch (Exception Ex)
            {
                ServiceLogger.InsertErrorLog(Ex.Source.ToString(), Ex.Message);
            }
        }

        /// <summary>
        /// Get a list from backup info data set
        /// </summary>
        /// <returns></returns>
        public List<BackupInfo> GetBackup()
        {
            // Every child of BackupDatabases is one backup entry, whatever its element name.
            string XPath = "//BackupDatabases/*";
            XmlNodeList allNodes = _xDoc.SelectNodes(XPath);

            List<BackupInfo> listBackupInfo = new List<BackupInfo>();

            //Loop throught he different config routines
            foreach (XmlNode node in allNodes)
            {
                // Each entry must have Name, Path, DestinationPath and Time children; a missing
                // one throws on the null element.
                BackupInfo backup = new BackupInfo(node["Name"].InnerText, node["Path"].InnerText, node["DestinationPath"].InnerText, node["Time"].InnerText);
                listBackupInfo.Add(backup);
            }
            releaseXmlDocument();
            return listBackupInfo;
        }

        private void releaseXmlDocument()
        {
        }
    }
}
