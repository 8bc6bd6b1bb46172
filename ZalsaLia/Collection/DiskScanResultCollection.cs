/*
 * Merges one disk-scan XML result into a shared log file under the machine's program-data folder,
 * keeping at most one summary per volume letter. AddTempratureInfoToLogFile creates the folders
 * and a bare analysis_report file if needed, then loads the log. GetVolumeLetter parses the scan
 * result, stamps its summary node with ScanDateTime and Collected attributes, and returns its
 * volume letter. IsCorrectvolumeLetter accepts only a single ASCII letter. Any existing summary
 * for that letter is removed before the new one is appended and saved. Repeated IO failures or any
 * other error delete the log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using ZalvaTec.KnownPath;

namespace ZalsaLia.Collection
{
    public class DiskScanResultCollection
    {
        /// <summary>
        /// Both folders are appended to the program-data path. The second is nested in the first,
        /// which is why they are created in that order.
        /// </summary>
        private const string FILE_FOLDER = @"\Sony Corporation\PELVOVAN Care\CollectionLogs";
        private const string SUB_FILE_FOLDER = @"\Sony Corporation\PELVOVAN Care\CollectionLogs\DiskScanDetection";

        private const string LOF_FILE_NAME = @"DiskScanResult.xml";
        /// <summary>
        /// Static and shared by all calls. It is filled with the 52 letters on the first call to
        /// IsCorrectvolumeLetter.
        /// </summary>
        private static List<string> _volumeList = new List<string>();

        public DiskScanResultCollection()
        {
        }

        public static void AddTempratureInfoToLogFile(string scanResult)
        {
            KnownPathManager knownPath = new KnownPathManager();
            string tempPath = knownPath.GetProgramDataPath();

            string filePath = tempPath + FILE_FOLDER;
            string subDirPath = tempPath + SUB_FILE_FOLDER;
            string fileFullName = subDirPath + "\\" + LOF_FILE_NAME;
            int count = 0;
            bool timeout = false;
            // IOException is the only error that uses up an attempt. So there are at most four
            // tries, 150 ms apart, before giving up.
            while (count < 4)
            {
                try
                {
                    // An empty result leaves timeout false, so nothing is written or deleted.
                    if (string.IsNullOrEmpty(scanResult))
                    {
                        break;
                    }

                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }

                    if (!Directory.Exists(subDirPath))
                    {
                        Directory.CreateDirectory(subDirPath);
                    }

                    // Seeds a new log with only an empty analysis_report root, so the load below
                    // always finds a document.
                    if (!File.Exists(fileFullName))
                    {
                        //create new file
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.OmitXmlDeclaration = false;
                        settings.Encoding = new UTF8Encoding(false);

                        XmlWriter wr = XmlWriter.Create(fileFullName, settings);
                        wr.WriteStartDocument(false);

                        wr.WriteStartElement(@"analysis_report");
                        wr.WriteEndElement();

                        wr.Flush();
                        wr.Close();
                    }

                    XmlDocument writer = new XmlDocument();
                    // With no resolver, loading does not fetch any external DTD or entity.
                    writer.XmlResolver = null;
                    writer.Load(fileFullName);

                    XmlNode rootNode = writer.SelectSingleNode(@"analysis_report");
                    if (rootNode != null)
                    {
                        XmlNode importSummaryNode = writer.CreateElement("summary");
                        // On success, importSummaryNode is replaced by the stamped summary node
                        // from the parsed scan result. Otherwise it keeps the empty element
                        // created above.
                        string volumeLetterIn = GetVolumeLetter(scanResult, ref importSummaryNode);

                        string checkedVolumeLetter = string.Empty;
                        // An invalid letter exits without saving. timeout keeps its value from any
                        // earlier failed attempt, so a prior IOException still triggers the delete
                        // below.
                        if (string.IsNullOrEmpty(volumeLetterIn) || !IsCorrectvolumeLetter(volumeLetterIn, ref checkedVolumeLetter))
                        {
                            break;
                        }

                        // For a checked letter "C", this selects the existing summary whose
                        // volume_letter is exactly 'C'. A 'c' entry is kept apart, because the
                        // comparison is case-sensitive.
                        string xPathForChecking = string.Format(@"/analysis_report/summary[@volume_letter='{0}']/self::node()", checkedVolumeLetter);
                        XmlNode checkingNode = rootNode.SelectSingleNode(xPathForChecking);

                        if (checkingNode != null)
                        {
                            rootNode.RemoveChild(checkingNode);
                        }

                        // The summary belongs to the scan result's document, so it must be
                        // imported before this document can append it.
                        XmlNode resultNode = writer.ImportNode(importSummaryNode, true); ;
                        rootNode.AppendChild(resultNode);
                    }
                    // If the file has no analysis_report root, it is saved back unchanged.
                    writer.Save(fileFullName);
                    timeout = false;
                    break;
                }
                catch (IOException)
                {
                    // For example, when the file is locked by another writer. If the fourth
                    // attempt also fails, the loop ends with timeout still true.
                    count++;
                    timeout = true;
                    Thread.Sleep(150);
                    continue;
                }
                catch (Exception)
                {
                    // Any other error stops at once, without retrying.
                    timeout = true;
                    break;
                }
            }

            if (timeout)
            {
                // Deletes the whole log, so summaries for other volumes are lost as well.
                DeleteLogFile(fileFullName);
            }
        }

        /// <summary>
        /// Returns true only for an exact, ordinal match with one letter A–Z or a–z. "C" passes,
        /// while "C:" and "cd" fail. On a match, checkedVolumeLetter receives the list entry.
        /// </summary>
        private static bool IsCorrectvolumeLetter(string volumeLetter, ref string checkedVolumeLetter)
        {
            bool result = false;

            if (_volumeList.Count == 0)
            {
                _volumeList.Add("A");
                _volumeList.Add("B");
                _volumeList.Add("C");
                _volumeList.Add("D");
                _volumeList.Add("E");
                _volumeList.Add("F");
                _volumeList.Add("G");
                _volumeList.Add("H");
                _volumeList.Add("I");
                _volumeList.Add("J");
                _volumeList.Add("K");
                _volumeList.Add("L");
                _volumeList.Add("M");
                _volumeList.Add("N");
                _volumeList.Add("O");
                _volumeList.Add("P");
                _volumeList.Add("Q");
                _volumeList.Add("R");
                _volumeList.Add("S");
                _volumeList.Add("T");
                _volumeList.Add("U");
                _volumeList.Add("V");
                _volumeList.Add("W");
                _volumeList.Add("X");
                _volumeList.Add("Y");
                _volumeList.Add("Z");

                _volumeList.Add("a");
                _volumeList.Add("b");
                _volumeList.Add("c");
                _volumeList.Add("d");
                _volumeList.Add("e");
                _volumeList.Add("f");
                _volumeList.Add("g");
                _volumeList.Add("h");
                _volumeList.Add("i");
                _volumeList.Add("j");
                _volumeList.Add("k");
                _volumeList.Add("l");
                _volumeList.Add("m");
                _volumeList.Add("n");
                _volumeList.Add("o");
                _volumeList.Add("p");
                _volumeList.Add("q");
                _volumeList.Add("r");
                _volumeList.Add("s");
                _volumeList.Add("t");
                _volumeList.Add("u");
                _volumeList.Add("v");
                _volumeList.Add("w");
                _volumeList.Add("x");
                _volumeList.Add("y");
                _volumeList.Add("z");
            }

            for (int i = 0; i < _volumeList.Count; i++)
            {
                if (_volumeList[i].Equals(volumeLetter))
                {
                    checkedVolumeLetter = _volumeList[i];
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the summary's volume_letter, or an empty string if the input is empty, is
        /// malformed XML, or lacks an analysis_report root, a summary node or the attribute.
        /// </summary>
        private static string GetVolumeLetter(string scanResult, ref XmlNode summaryNode)
        {
            string volumeLetter = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(scanResult))
                {
                    return volumeLetter;
                }

                XmlDocument objXmlDocument = new XmlDocument();
                objXmlDocument.XmlResolver = null;
                objXmlDocument.LoadXml(scanResult);
                XmlNode rootNode = objXmlDocument.SelectSingleNode("analysis_report");

                if (rootNode != null)
                {
                    // Add scan time attribute into the summary node
                    DateTime scanTime = DateTime.Now;
                    // Uses the round-trip "o" format, so the stamp carries the local UTC offset.
                    string scanTimeString = DateTime.SpecifyKind(scanTime, DateTimeKind.Local).ToString("o");

                    // Summary node
                    string summaryXpath = "/analysis_report/summary";
                    XmlNode actualSummaryNode = rootNode.SelectSingleNode(summaryXpath);

                    if (actualSummaryNode != null)
                    {
                        // The letter is read before the new attributes are appended, and the
                        // summary is still stamped even without it.
                        if (actualSummaryNode.Attributes["volume_letter"] != null)
                        {
                            volumeLetter = actualSummaryNode.Attributes["volume_letter"].Value;
                        }

                        XmlAttribute scanDateTimeAttribute = objXmlDocument.CreateAttribute("ScanDateTime");
                        scanDateTimeAttribute.Value = scanTimeString;

                        actualSummaryNode.Attributes.Append(scanDateTimeAttribute);

                        XmlAttribute collectTimeAttribute = objXmlDocument.CreateAttribute("Collected");

                        collectTimeAttribute.Value = "false";

                        actualSummaryNode.Attributes.Append(collectTimeAttribute);

                        // The caller's node is replaced only when a summary exists.
                        summaryNode = actualSummaryNode;
                    }
                }
            }
            catch
            {
                // Parse failures are turned into an empty letter, which makes the caller stop
                // without saving.
                volumeLetter = string.Empty;
            }

            return volumeLetter;
        }

        /// <summary>
        /// Deletes the log if it exists and ignores any error while doing so.
        /// </summary>
        private static void DeleteLogFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
