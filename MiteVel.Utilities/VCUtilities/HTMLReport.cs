using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Writes a one-click care report (an encrypted ReportNNNNN.xml of the report folder) as an
    /// HTML page, and keeps the history index of those pages.
    /// </summary>
    public class HTMLReport
    {
        private readonly string _htmlPath;
        private readonly string _reportFileName;
        private readonly string _heading;

        /// <summary>
        /// Prepares the page of a report.
        /// </summary>
        /// <param name="htmlPath">The HTML file to write</param>
        /// <param name="reportFileName">The report's file name in the report folder, "ReportNNNNN.xml"</param>
        /// <param name="heading">Heading of the page; empty for the report's name</param>
        public HTMLReport(string htmlPath, string reportFileName, string heading = "")
        {
            _htmlPath = htmlPath;
            _reportFileName = reportFileName;
            _heading = string.IsNullOrEmpty(heading) ? Path.GetFileNameWithoutExtension(reportFileName) : heading;
        }

        /// <summary>
        /// Writes the page: a table for each part of the report (VC, Performance, VHD ...) with a
        /// row for each of its items and their attributes.
        /// </summary>
        /// <param name="overwrite">False keeps a page that is already there</param>
        /// <param name="requiredSpace">Set to the bytes the page needs when its drive is too full</param>
        /// <returns>True when the page is there</returns>
        public bool GenerateHtml(bool overwrite, ref ulong requiredSpace)
        {
            requiredSpace = 0;
            if (!overwrite && File.Exists(_htmlPath))
            {
                return true;
            }

            try
            {
                string reportXml = string.Empty;
                Aes.DecryptFileToString(VCPathManager.ReportFolderPath + _reportFileName, ref reportXml, Encoding.UTF8);
                XmlDocument report = new XmlDocument { XmlResolver = null };
                report.LoadXml(reportXml);

                StringBuilder html = new StringBuilder("<!DOCTYPE html>\r\n<html>\r\n<head><meta charset=\"utf-8\" /><title>");
                html.Append(WebUtility.HtmlEncode(_heading)).Append("</title></head>\r\n<body>\r\n<h1>").Append(WebUtility.HtmlEncode(_heading)).Append("</h1>\r\n");
                foreach (XmlElement part in report.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    html.Append("<h2>").Append(WebUtility.HtmlEncode(part.LocalName + " " + Attributes(part))).Append("</h2>\r\n<table>\r\n");
                    foreach (XmlElement item in part.ChildNodes.OfType<XmlElement>())
                    {
                        html.Append("<tr><th>").Append(WebUtility.HtmlEncode(item.LocalName)).Append("</th><td>")
                            .Append(WebUtility.HtmlEncode(Attributes(item) + " " + item.InnerText).Trim()).Append("</td></tr>\r\n");
                    }
                    html.Append("</table>\r\n");
                }
                html.Append("</body>\r\n</html>\r\n");

                byte[] page = Encoding.UTF8.GetBytes(html.ToString());
                DriveInfo drive = DriveInfo.GetDrives().Where(d => Path.GetFullPath(_htmlPath).StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
                if (drive != null && drive.IsReady && drive.AvailableFreeSpace < page.Length)
                {
                    requiredSpace = (ulong)page.Length;
                    return false;
                }
                File.WriteAllBytes(_htmlPath, page);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Attributes(XmlElement element)
        {
            return string.Join(", ", element.Attributes.Cast<XmlAttribute>().Select(a => a.Name + ": " + a.Value));
        }

        /// <summary>
        /// Adds this page to the history index (root "reportlist"), numbered after the others.
        /// </summary>
        /// <param name="indexFilePath">The index file; it must exist</param>
        /// <param name="htmlFileName">The page's file name, "ReportNNNNN.html"</param>
        /// <param name="version">Product version</param>
        /// <param name="cultureFolder">Culture of the report</param>
        /// <param name="time">Date of the report</param>
        /// <param name="lastNewAddedItem">Set to the new entry</param>
        /// <returns>False when the index cannot be read or written</returns>
        public bool UpdateHTMLIndex(string indexFilePath, string htmlFileName, string version, string cultureFolder, string time, ref XMLWrapper lastNewAddedItem)
        {
            XMLWrapper index = new XMLWrapper();
            if (!index.LoadXmlFile(indexFilePath))
            {
                return false;
            }

            XMLWrapper item = index.NewChild("report", string.Empty);
            item.AddAttribute("ID", index.NumChildren.ToString());
            item.AddAttribute("file_name", htmlFileName);
            item.AddAttribute("version", version);
            item.AddAttribute("culture", cultureFolder);
            item.AddAttribute("time", time);
            lastNewAddedItem = item;
            return index.SaveXmlForUpdate(indexFilePath);
        }
    }
}
