/*
 * Loads cleanup definitions from an XML file into memory: a version string, a list of groups, and
 * a list of items that each carry extensions, folders and registry keys. It can also merge in a
 * downloaded file and write the merged set back. The parameterless constructor reads the file
 * under the user's application data folder. AppendFromInternet asks VersionChecker whether a newer
 * file exists, downloads it to a temporary path, loads it through the path-taking constructor and
 * adds only groups and items whose IDs are new. SaveToDisk then writes the whole set to the
 * default path, in the element layout LoadFromDisk reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Security;

namespace CleanupAssistantClasses.Cleaner
{
    public class CleanerDefinitions
    {
        /// <summary>
        /// Holds the text of the first version element found under the root; it stays empty when
        /// the definitions file does not exist.
        /// </summary>
        public string Version = "";
        public List<GroupDefinition> Groups = new List<GroupDefinition>();
        public List<ItemDefinition> Items = new List<ItemDefinition>();
        
        /// <summary>
        /// Loads from trash.xml in the CleanupAssistant folder under the roaming application data
        /// folder, which is the same path SaveToDisk writes to.
        /// </summary>
        public CleanerDefinitions()
        {
            string DataPath;
            DataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\trash.xml";
            LoadFromDisk(DataPath);
        }

        /// <summary>
        /// Loads from any path; AppendFromInternet uses this to read the downloaded temporary file.
        /// </summary>
        public CleanerDefinitions(string DefinitionsFile)
        {
            LoadFromDisk(DefinitionsFile);
        }        

        /// <summary>
        /// Appends to Groups and Items instead of replacing them. When the file is absent it does
        /// nothing, so both lists and Version stay empty. Each lookup uses a descendant axis, so
        /// the first matching element at any depth below the context node is taken.
        /// </summary>
        private void LoadFromDisk(string DefinitionsFile)
        {
            string DataPath;
            DataPath = DefinitionsFile;
            if (File.Exists(DataPath))
            {
                XmlDocument ConfigFile = new XmlDocument();
                XmlTextReader Reader = new XmlTextReader(DataPath);
                // The document type declaration is skipped instead of processed, so no DTD rules
                // or external entities are applied while loading.
                Reader.DtdProcessing = DtdProcessing.Ignore;
                // The reader is closed even if Load throws; the exception still propagates out of
                // the constructor.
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
                // A file without a version element makes VersionNode null and throws here; the
                // same holds for the groups and items elements below.
                Version = VersionNode.InnerText.Trim();

                XmlNode GroupsNode = RootNode.SelectSingleNode("descendant::groups");
                GroupDefinition GroupDef;
                // Each child of groups becomes one group, with its id attribute as the ID and its
                // text as the name, both trimmed. For example, <group id="g1"> Browser </group>
                // gives ID g1 and name Browser.
                foreach (XmlNode GroupNode in GroupsNode.ChildNodes)
                {
                    GroupDef = new GroupDefinition();
                    GroupDef.GroupID = GroupNode.Attributes["id"].InnerText.Trim();
                    GroupDef.GroupName = GroupNode.InnerText.Trim();
                    Groups.Add(GroupDef);
                }

                XmlNode ItemsNode = RootNode.SelectSingleNode("descendant::items");
                foreach (XmlNode ItemNode in ItemsNode.ChildNodes)
                {
                    ItemDefinition ItemDef = new ItemDefinition();
                    // Each item needs id and group attributes and name, checked, extensions,
                    // folders, scansubfolders and regkeys children. If any is missing, the lookup
                    // returns null and loading throws.
                    ItemDef.ID = ItemNode.Attributes["id"].InnerText.Trim();
                    ItemDef.Group = ItemNode.Attributes["group"].InnerText.Trim();
                    ItemDef.Name = ItemNode.SelectSingleNode("descendant::name").InnerText.Trim();
                    // The checked and scansubfolders texts must be integers; text such as yes
                    // makes Convert.ToInt32 throw a FormatException.
                    ItemDef.Checked = Convert.ToInt32(ItemNode.SelectSingleNode("descendant::checked").InnerText.Trim());

                    XmlNode ExtensionsNode = ItemNode.SelectSingleNode("descendant::extensions");
                    // Every child of extensions, and likewise of folders, is stored as a trimmed
                    // string in document order.
                    foreach (XmlNode ExtensionNode in ExtensionsNode.ChildNodes)
                    {
                        ItemDef.Extensions.Add(ExtensionNode.InnerText.Trim());
                    }

                    XmlNode FoldersNode = ItemNode.SelectSingleNode("descendant::folders");
                    foreach (XmlNode FolderNode in FoldersNode.ChildNodes)
                    {
                        ItemDef.Folders.Add(FolderNode.InnerText.Trim());
                    }

                    ItemDef.Scansubfolders = Convert.ToInt32(ItemNode.SelectSingleNode("descendant::scansubfolders").InnerText.Trim());

                    XmlNode RegKeysNode = ItemNode.SelectSingleNode("descendant::regkeys");
                    // Each regkey child keeps its id and subkey attributes, and its text becomes
                    // Content.
                    foreach (XmlNode RegKeyNode in RegKeysNode.ChildNodes)
                    {
                        RegKeyDefinition RegKeyDef = new RegKeyDefinition();
                        RegKeyDef.ID = RegKeyNode.Attributes["id"].InnerText.Trim();
                        RegKeyDef.SubKey = RegKeyNode.Attributes["subkey"].InnerText.Trim();
                        RegKeyDef.Content = RegKeyNode.InnerText.Trim();
                        ItemDef.RegKeys.Add(RegKeyDef);
                    }
                    Items.Add(ItemDef);
                }                                
            }            
        }

        /// <summary>
        /// Merges newer definitions into this instance and saves them. Existing entries win: an
        /// incoming group or item is added only when no entry with the same ID is present, so a
        /// changed definition for a known ID is not applied.
        /// </summary>
        public void AppendFromInternet()
        {
            VersionChecker VersionCheckDef = new VersionChecker();
            // Reading NewVersionAvailable runs the version check, which also sets DownloadURL;
            // that side effect supplies the address DownloadFile uses below.
            if (VersionCheckDef.NewVersionAvailable)
            {
                try
                {
                    string DataPath;
                    DataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\trash-temp.xml";
                    System.Net.WebClient Dwnldr = new System.Net.WebClient();
                    // The download overwrites any earlier trash-temp.xml in the same folder.
                    Dwnldr.DownloadFile(VersionCheckDef.DownloadURL, DataPath);
                    CleanerDefinitions Def = new CleanerDefinitions(DataPath);
                    // The version always comes from the downloaded file, even though older entries
                    // are kept, so the saved file reports the newer version.
                    this.Version = Def.Version;

                    foreach (GroupDefinition GroupDef in Def.Groups)
                    {
                        // ContainsGroup compares exactly and case-sensitively. IDs loaded by
                        // LoadFromDisk are already trimmed, so this Trim changes nothing for them.
                        if (!this.ContainsGroup(GroupDef.GroupID.Trim()))
                        {
                            this.Groups.Add(GroupDef);
                        }
                    }

                    foreach (ItemDefinition ItemDef in Def.Items)
                    {
                        if (!this.ContainsItem(ItemDef.ID.Trim()))
                        {
                            this.Items.Add(ItemDef);
                        }
                    }
                    // The temporary file is removed before saving. If any step in this block
                    // throws, the catch ends the method, and entries already merged stay in memory
                    // without being saved.
                    File.Delete(DataPath);
                    SaveToDisk();
                }
                catch (Exception)
                {
                }
            }
        }        

        /// <summary>
        /// Overwrites the default trash.xml with the current Version, Groups and Items, whatever
        /// path they were loaded from. The CleanupAssistant folder must already exist;
        /// CheckForDefinitions in VersionChecker creates it.
        /// </summary>
        public void SaveToDisk()
        {
            string DataPath;            
            DataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CleanupAssistant\\trash.xml";

            TextWriter SaveFile;
            // StreamWriter writes UTF-8 by default, which matches the encoding named in the
            // declaration.
            SaveFile = new StreamWriter(DataPath, false);
            SaveFile.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            SaveFile.WriteLine("<trash>");
            // SecurityElement.Escape turns <, >, &, quote and apostrophe into entities, so text
            // such as R&D reads back through LoadFromDisk unchanged.
            SaveFile.WriteLine("<version>" + SecurityElement.Escape(Version) + "</version>");
            SaveFile.WriteLine("<groups>");
            foreach(GroupDefinition GroupDef in this.Groups)
            {
                SaveFile.WriteLine("<group id=\"" + SecurityElement.Escape(GroupDef.GroupID) + "\">" + SecurityElement.Escape(GroupDef.GroupName) + "</group>");                
            }
            SaveFile.WriteLine("</groups>");
            SaveFile.WriteLine("<items>");
            foreach (ItemDefinition ItemDef in this.Items)
            {
                SaveFile.WriteLine("<item id=\"" + SecurityElement.Escape(ItemDef.ID) + "\" group=\"" + SecurityElement.Escape(ItemDef.Group) + "\">");
                SaveFile.WriteLine("<name>" + SecurityElement.Escape(ItemDef.Name) + "</name>");
                // Integers are written as plain text, the form Convert.ToInt32 reads back.
                SaveFile.WriteLine("<checked>" + ItemDef.Checked.ToString() + "</checked>");
                SaveFile.WriteLine("<extensions>");
                foreach (string Extension in ItemDef.Extensions)
                {
                    SaveFile.WriteLine("<extension>" + SecurityElement.Escape(Extension) + "</extension>");
                }
                SaveFile.WriteLine("</extensions>");
                SaveFile.WriteLine("<folders>");
                foreach (string Folder in ItemDef.Folders)
                {
                    SaveFile.WriteLine("<folder>" + SecurityElement.Escape(Folder) + "</folder>");
                }
                SaveFile.WriteLine("</folders>");
                SaveFile.WriteLine("<scansubfolders>" + ItemDef.Scansubfolders.ToString() + "</scansubfolders>");
                SaveFile.WriteLine("<regkeys>");
                foreach (RegKeyDefinition RegKeyDef in ItemDef.RegKeys)
                {
                    SaveFile.WriteLine("<regkey id=\"" + SecurityElement.Escape(RegKeyDef.ID) + "\" subkey=\"" + SecurityElement.Escape(RegKeyDef.SubKey) + "\">" + SecurityElement.Escape(RegKeyDef.Content) + "</regkey>");
                }
                SaveFile.WriteLine("</regkeys>");
                SaveFile.WriteLine("</item>");
            }
            SaveFile.WriteLine("</items>");
            SaveFile.WriteLine("</trash>");
            SaveFile.Flush();
            SaveFile.Close();
            SaveFile.Dispose();
        }
                
        /// <summary>
        /// Linear search with exact, case-sensitive comparison; an empty list gives false.
        /// </summary>
        public bool ContainsGroup(string SearchGroupID)
        {
            foreach (GroupDefinition GroupDef in this.Groups)
            {
                if (GroupDef.GroupID == SearchGroupID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsItem(string SearchItemID)
        {
            foreach (ItemDefinition ItemDef in this.Items)
            {
                if (ItemDef.ID == SearchItemID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first item with the ID, or null when none matches; when IDs are duplicated,
        /// later items are never returned.
        /// </summary>
        public ItemDefinition FindItem(string SearchItemID)
        {
            foreach (ItemDefinition ItemDef in this.Items)
            {
                if (ItemDef.ID == SearchItemID)
                {
                    return ItemDef;
                }
            }
            return null;
        }

        #region CLASSES


        /// <summary>
        /// One group entry: an ID, which items refer to through their Group field, and a name.
        /// </summary>
        public class GroupDefinition
        {
            public string GroupID = "";
            public string GroupName = "";
        }

        /// <summary>
        /// One cleanup item as read from an item element; Checked and Scansubfolders hold the
        /// integers from the checked and scansubfolders elements.
        /// </summary>
        public class ItemDefinition
        {
            public string ID = "";
            public string Group = "";
            public string Name = "";
            public List<string> Extensions = new List<string>();
            public List<string> Folders = new List<string>();
            public int Checked = 0;
            public int Scansubfolders = 0;
            public List<RegKeyDefinition> RegKeys = new List<RegKeyDefinition>();            
        }

        /// <summary>
        /// One regkey element: its id and subkey attributes plus its trimmed text.
        /// </summary>
        public class RegKeyDefinition
        {
            public string ID = "";
            public string SubKey = "";
            public string Content = "";
        }

        #endregion
    }
}
