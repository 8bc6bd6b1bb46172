/*
 * Stamps SortIndex attributes onto the elements of a report XmlDocument so its items can be shown
 * in a fixed order. EnforceItemOrder first works out a version. If the root has attributes, the
 * version comes from its Version attribute. Otherwise it is 7 when the first check element under a
 * VC child already has SortIndex, and 0 when it does not. Only a version of exactly 0 starts
 * injection, which walks the whole tree and gives each recognised element a hard-coded index
 * chosen by its name or, for check elements, by its HelpTopic. The document is changed in place.
 */
using System;
using System.Linq;
using System.Xml;

using MiteVel.Utilities.VCUtilities;

namespace OneClickCareBL
{
    class ReportXmlHelper
    {
        // The definition of the .xml displaying ordering is wrapped in this method.
        public static void EnforceItemOrder(XmlDocument xmlDoc)
        {
            // An empty document has no root to read or stamp, so it is left unchanged.
            if (xmlDoc.DocumentElement == null)
                return;

            // A root with Version="7" gives 7 and the document is left alone; a root with
            // attributes but no Version, or an unparsable one, gives 0 and is stamped.
            double reportVersion = GetReportVersion(xmlDoc);
            // Comparing exactly with zero works because every path that yields 0 assigns the
            // literal 0 rather than computing it.
            if (reportVersion == 0d)
                InjectSortIndecies(xmlDoc.DocumentElement);
        }

        private static double GetReportVersion(XmlDocument doc)
        {
            double version = 0;
            if(doc.DocumentElement == null)
                return version;

            // Any root attribute, even one unrelated to Version, sends the lookup to
            // GetRootVersion; only a root with no attributes at all is searched for a VC child.
            if (doc.DocumentElement.HasAttributes)
                version = GetRootVersion(doc.DocumentElement);
            else
            {
                // Legacy Vaio7 xml has no Version specification in their Root
                foreach (XmlElement node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    // There is no break, so when the root has several VC children the last one
                    // decides the version.
                    if (node.Name == "VC")
                    {
                        version = GetVersion(node);
                    }
                }
            }
            return version;
        }

        private static double GetVersion(XmlElement node)
        {
            // Stays 0 when there is no check child or the first one lacks SortIndex, which marks
            // the report as needing injection.
            double version = 0;
            foreach (XmlElement checkNode in node.ChildNodes.OfType<XmlElement>())
            {
                if (checkNode.Name == "check")
                {
                    // This is the first check Node
                    // If it has already taken the SortIndex attribute
                    // this is a new report
                    if (checkNode.Attributes.Cast<XmlAttribute>().Any(attribute => attribute.Name == "SortIndex"))
                    {
                        // The float literal 7f widens to the double 7, so the caller's zero test
                        // sees a nonzero version and skips injection; the break below limits the
                        // test to the first check element.
                        version = 7f;
                    }
                    break;
                }
            }

            return version;
        }

        private static double GetRootVersion(XmlElement node)
        {
            double version = 0;
            // The attribute is looked up by exact name, so a "version" attribute in another case
            // is not found and the result stays 0.
            XmlAttribute versionNode = node.Attributes["Version"];
            if (versionNode != null)
                double.TryParse(versionNode.Value, out version);
            return version;
        }

        private static void InjectSortIndecies(XmlElement node)
        {
            // Children are stamped before their parent, so every element at any depth is reached;
            // OfType skips non-element nodes such as text.
            if (node.HasChildNodes)
                foreach (XmlElement childNode in node.ChildNodes.OfType<XmlElement>())
                    InjectSortIndecies(childNode);

            // Names are lower-cased invariantly, so "BootTime" and "BOOTTIME" both match
            // "boottime" and get SortIndex "180"; unmatched names get no new attribute.
            switch (node.Name.ToLowerInvariant())
            {
                // At Diagnostic Section
                case "internalbatteryhealth":
                    AppendSortIndexAttribute(node, 149);
                    break;

                case "batteryhealth":
                    AppendSortIndexAttribute(node, 150);
                    break;

                case "batterybcf":
                    AppendSortIndexAttribute(node, 160);
                    break;

                case "harddisk":
                    AppendSortIndexAttribute(node, 170);
                    break;

                case "boottime":
                    AppendSortIndexAttribute(node, 180);
                    break;

                case "shutdowntime":
                    AppendSortIndexAttribute(node, 190);
                    break;

                case "totalstartuptime":
                    AppendSortIndexAttribute(node, 200);
                    break;

                case "totalstartupapp":
                    AppendSortIndexAttribute(node, 210);
                    break;

                case "network":
                    AppendSortIndexAttribute(node, 220);
                    break;

                // The numbers, not the case order, set the display order: mostinv 260, busyproc
                // 270, mostbusyback 280.
                case "mostinv":
                    AppendSortIndexAttribute(node, 260);
                    break;

                case "mostbusyback":
                    AppendSortIndexAttribute(node, 280);
                    break;

                case "busyproc":
                    AppendSortIndexAttribute(node, 270);
                    break;

                case "totalcrashapp":
                    AppendSortIndexAttribute(node, 290);
                    break;

                case "totalwindowcrash":
                    AppendSortIndexAttribute(node, 300);
                    break;
                    
                // At Performance Tune Up Section
                // At Security  Section
                // At SystemSetting Section
                // Here deal with the VAIO7 format xml
                case "check":
                    // A check element gets its index from its HelpTopic attribute instead of its
                    // name.
                    AppendCheckSortIndexAttribute(node);
                    break;

                default:
                    break;
            }
        }

        // Deal with VAIO7 report format only
        private static void AppendCheckSortIndexAttribute(XmlElement node)
        {
            // HelpTopic values are lower-cased before matching, so "NetBooster" gets 105.
            string helpTopic = GetHelpTopic(node);
            switch (helpTopic.ToLowerInvariant())
            {
                // At More Options - Great Performance Section
                case "netbooster":
                    AppendSortIndexAttribute(node, 105);
                    break;

                case "programaccelerator":
                    AppendSortIndexAttribute(node, 110);
                    break;

                case "memorycompactor":
                    AppendSortIndexAttribute(node, 115);
                    break;

                case "diskdefragmenter":
                    AppendSortIndexAttribute(node, 120);
                    break;

                case "diskcleaner":
                    AppendSortIndexAttribute(node, 130);
                    break;

                case "registrydefragmenter":
                    AppendSortIndexAttribute(node, 135);
                    break;

                // At More Options - Battery Care Section
                case "batteryhealth":
                    // Same 150 as a batteryhealth element in InjectSortIndecies, so both report
                    // formats put battery health at the same position.
                    AppendSortIndexAttribute(node, 150);
                    break;

                case "batterycarefunction":
                    AppendSortIndexAttribute(node, 160);
                    break;

                case "networkbandwidth":
                    AppendSortIndexAttribute(node, 230);
                    break;

                case "diskbandwidth":
                    AppendSortIndexAttribute(node, 240);
                    break;

                case "cpuavailable":
                    AppendSortIndexAttribute(node, 250);
                    break;

                // At Security Check
                case "firewall":
                    AppendSortIndexAttribute(node, 410);
                    break;

                case "antivirus":
                    AppendSortIndexAttribute(node, 420);
                    break;

                case "":
                    AppendSortIndexAttribute(node, 430);
                    break;

                case "antispyware":
                    AppendSortIndexAttribute(node, 440);
                    break;

                case "windowsupdate":
                    AppendSortIndexAttribute(node, 450);
                    break;

                case "vaioupdate":
                    AppendSortIndexAttribute(node, 460);
                    break;

                case "selfheal":
                    AppendSortIndexAttribute(node, 470);
                    break;

                // At System Setting Check
                case "windowsrestorepoint":
                    AppendSortIndexAttribute(node, 510);
                    break;

                case "windowsbackup":
                    AppendSortIndexAttribute(node, 520);
                    break;

                case "createrecoverydiscs":
                    AppendSortIndexAttribute(node, 530);
                    break;

                case "windowsautomaticupdatesettings":
                    AppendSortIndexAttribute(node, 540);
                    break;

                case "internetsecuritysettings":
                    AppendSortIndexAttribute(node, 550);
                    break;

                case "useraccountcontrolsettings":
                    AppendSortIndexAttribute(node, 560);
                    break;

                case "devicemanager":
                    AppendSortIndexAttribute(node, 570);
                    break;

                case "internetconnectivity":
                    AppendSortIndexAttribute(node, 580);
                    break;

                default:
                    break;
            }
        }

        private static string GetHelpTopic(XmlElement node)
        {
            // Attribute names are matched case-sensitively, and the first HelpTopic found is
            // returned.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name == "HelpTopic")
                    return attribute.Value;
            }

            // A check with no HelpTopic yields an empty string, which the empty-string case in
            // AppendCheckSortIndexAttribute maps to 430.
            return string.Empty;
        }

        private static void AppendSortIndexAttribute(XmlElement node, int index)
        {
            // SetAttribute replaces any existing SortIndex, so a node stamped twice keeps only the
            // last index.
            node.SetAttribute("SortIndex", index.ToString());
        }
    }
}
