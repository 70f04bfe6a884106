/*
 * Describes how a fixture type is shown, loaded from XML "*.view" files in the directory stored
 * under the "fixturespath" setting and kept in a static list. GetFromFixtureType fills that list
 * on first use through ReadViewInfos, then returns the first entry whose fixture type equals the
 * requested one. Each file contributes at most one entry, holding three things: the fixture type
 * named by its fixture id, an images directory, and slot positions as rows of integers. Read
 * errors are shown in message boxes rather than thrown to callers.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase;
using fmUtilities;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace bridaLia.AppLogic
{
    public class FixtureTypeViewInfo
    {
        #region Data members

        private FixtureType mFixtureType;

        private string mImagesDir;

        /// <summary>
        /// Slot position rows in file order; each inner list holds the integers from one row
        /// element's idx attribute and may be empty.
        /// </summary>
        private List<List<int>> mRows;

        #endregion


        #region Constructors and hidden members

        /// <summary>
        /// Instances are created only by ReadViewInfos, one per file that parses far enough.
        /// </summary>
        private FixtureTypeViewInfo(FixtureType fixtureType, string imagesDir, List<List<int>> rows)
        {
            mFixtureType = fixtureType;
            mImagesDir = imagesDir;
            mRows = rows;
        }

        #endregion


        #region Properties

        public FixtureType FixtureType
        {
            get { return mFixtureType; }
        }

        public string ImagesDir
        {
            get { return mImagesDir; }
        }

        public List<List<int>> Rows
        {
            get { return mRows; }
        }

        #endregion


        #region Methods

        public static FixtureTypeViewInfo GetFromFixtureType(FixtureType fixtureType)
        {
            if (fixtureType == null)
            {
                return null;
            }

            // Reading is retried on each call while the list is still null, which is the case when
            // the setting, the fixture types, the directory or any view file is missing. Once the
            // list exists, even empty, files are not read again.
            if (sFixtureTypeViewInfos == null)
            {
                ReadViewInfos();
            }
            if (sFixtureTypeViewInfos == null)
            {
                return null;
            }

            // Entries are compared with == on FixtureType; if several files name the same type,
            // the one read first wins, in the order Directory.GetFiles returns.
            foreach (FixtureTypeViewInfo fixtureTypeViewInfo in sFixtureTypeViewInfos)
            {
                if ((fixtureTypeViewInfo != null) && (fixtureTypeViewInfo.FixtureType == fixtureType))
                {
                    return fixtureTypeViewInfo;
                }
            }

            return null;
        }

        private static void ReadViewInfos()
        {
            object objPath = AppGlobals.Instance() != null ? AppGlobals.Instance().GetValue("fixturespath") : null;
            string sFixturesPath = objPath != null ? objPath as string : null;
            if (string.IsNullOrEmpty(sFixturesPath))
            {
                return;
            }

            FixtureType[] fixtureTypes = FixtureTypeSet.GetAll();
            if ((fixtureTypes == null) || (fixtureTypes.Length == 0))
            {
                return;
            }

            if (!System.IO.Directory.Exists(sFixturesPath))
            {
                return;
            }

            string[] filenames = System.IO.Directory.GetFiles(sFixturesPath, "*." + "view");
            if ((filenames == null) || (filenames.Length == 0))
            {
                return;
            }

            // The list is created before parsing starts, so an exception part way through keeps
            // the entries of files already parsed in the cache.
            sFixtureTypeViewInfos = new List<FixtureTypeViewInfo>();

            try
            {
                foreach (string filename in filenames)
                {
                    if (File.Exists(filename))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(filename);

                        // The document node is the first top-level node that has children, which
                        // passes over an XML declaration or other childless leading nodes.
                        XmlNode docNode = doc.FirstChild;
                        while (docNode != null && !docNode.HasChildNodes)
                            docNode = docNode.NextSibling;
                        if (docNode == null || !docNode.HasChildNodes || docNode.ChildNodes == null)
                        {
                            string sNodeName = docNode != null ? docNode.Name : string.Empty;
                            LocString sLocal = new LocString("Msg_ErrMissingXMLNode", string.Format("Missing XML node [Node]!", sNodeName));
                            sLocal.InsertParameter("Node", sNodeName);
                            fmInterfaceBase.Globals.ShowMessageBox(sLocal.GetString(), Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
                            continue;
                        }

                        XmlNode fixtureNode = null;
                        FixtureType matchedFixtureType = null;
                        string sValue;

                        // Finds the first fixture element whose id matches a known fixture type ID
                        // ignoring case; a fixture element with an unknown id is passed over and
                        // the search goes on.
                        foreach (XmlNode node in docNode.ChildNodes)
                        {
                            if (node == null || node.NodeType != XmlNodeType.Element || node.NodeType == XmlNodeType.Comment)
                                continue;
                            string sName = node.Name.ToLower();
                            if (sName == "fixture")
                            {
                                if (XMLUtil.GetAttribute(node, "id", out sValue) && !string.IsNullOrEmpty(sValue))
                                {
                                    foreach (FixtureType fixtureType in fixtureTypes)
                                    {
                                        if (fixtureType == null) continue;
                                        if (fixtureType.ID.ToLower() == sValue.ToLower())
                                        {
                                            matchedFixtureType = fixtureType;
                                            fixtureNode = node;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (fixtureNode != null)
                                break;
                        }
                        if (fixtureNode == null)
                        {
                            // This skips only this file; the remaining files are still read.
                            continue;
                        }

                        // A missing imagesDir attribute leaves an empty directory; a relative one
                        // is resolved against the fixtures directory, so "img" under "D:\fix"
                        // becomes "D:\fix\img".
                        string sImagesDir = string.Empty;
                        if (XMLUtil.GetAttribute(fixtureNode, "imagesDir", out sValue))
                        {
                            sImagesDir = sValue;
                            if (!Path.IsPathRooted(sImagesDir))
                            {
                                sImagesDir = Path.Combine(sFixturesPath, sImagesDir);
                            }
                        }

                        // Only the first slotpos element under the matched fixture is used.
                        XmlNode slotposNode = null;
                        foreach (XmlNode node in fixtureNode.ChildNodes)
                        {
                            if (node == null || node.NodeType != XmlNodeType.Element || node.NodeType == XmlNodeType.Comment)
                                continue;
                            string sName = node.Name.ToLower();
                            if (sName == "slotpos")
                            {
                                slotposNode = node;
                            }
                            if (slotposNode != null)
                                break;
                        }
                        if (slotposNode == null)
                        {
                            // Here too, this skips only this file.
                            continue;
                        }

                        // Each row element's idx attribute is split at commas and every part that
                        // parses as an integer is kept, so idx="1,2,x,4" gives the row 1, 2, 4. A
                        // row whose parts all fail to parse is still added as an empty row, but a
                        // row without idx is not added.
                        List<List<int>> rows = new List<List<int>>();
                        foreach (XmlNode node in slotposNode.ChildNodes)
                        {
                            if (node == null || node.NodeType != XmlNodeType.Element || node.NodeType == XmlNodeType.Comment)
                                continue;
                            string sName = node.Name.ToLower();
                            if (sName == "row")
                            {
                                if (XMLUtil.GetAttribute(node, "idx", out sValue) && !string.IsNullOrEmpty(sValue))
                                {
                                    string[] sStrs = StringUtil.SeperateString(sValue, ',');
                                    if (sStrs != null)
                                    {
                                        List<int> row = new List<int>();
                                        foreach (string sStr in sStrs)
                                        {
                                            if (string.IsNullOrEmpty(sStr))
                                                continue;

                                            int nStr;
                                            if (!int.TryParse(sStr, out nStr))
                                                continue;

                                            row.Add(nStr);
                                        }
                                        rows.Add(row);
                                    }
                                }
                            }
                        }

                        // Reached only when both a matching fixture element and a slotpos element
                        // were found.
                        sFixtureTypeViewInfos.Add(new FixtureTypeViewInfo(matchedFixtureType, sImagesDir, rows));
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends reading for all remaining files; entries added so far stay in
                // the list.
                CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.CriticalError);
            }
        }

        #endregion


        #region Static

        private static List<FixtureTypeViewInfo> sFixtureTypeViewInfos;

        #endregion
    }
}
