/*
 * Loads the list of supported configurations from 1CConfigs.xml. The file is taken from the given
 * folder if it exists there, and otherwise from the resource embedded in this assembly. Each child
 * element of the Configs root becomes one element holding its attributes and a list of Support
 * entries that name editions and templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Alnotor.ZalvaVik.Desktop
{
    public class OneCConfigurationElement
    {
        const string configName = "1CConfigs.xml";

        /// <summary>
        /// BatchSupport defaults to true, matching how GetAvaliableList treats a missing attribute.
        /// </summary>
        public OneCConfigurationElement()
        {
            SupportTypes = new List<SupportedTypes>();
            BatchSupport = true;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string OneCConfigName { get; set; }
        public string OneCConfigVersion { get; set; }

        public string MainFilePath { get; set; }
        public string SettingsFile { get; set; }

        public bool OnlineSupport { get; set; }
        public bool BatchSupport { get; set; }

        public List<SupportedTypes> SupportTypes { get; set; }

        public static List<OneCConfigurationElement> GetAvaliableList(string folder)
        {
            List<OneCConfigurationElement> returnList = new List<OneCConfigurationElement>();

            // The first embedded resource whose name contains the file name; it is used only when
            // the folder has no such file.
            string configFile = typeof(OneCConfigurationElement).Assembly.GetManifestResourceNames().FirstOrDefault(x => x.Contains(configName));
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            doc.XmlResolver = null;
            var file = Path.Combine(folder, configName);
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (Stream stream = File.Exists(file) ? File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) : typeof(OneCConfigurationElement).Assembly.GetManifestResourceStream(configFile))
            {
                doc.Load(stream);
                foreach (XmlNode conf in doc["Configs"].ChildNodes.OfType<XmlElement>())
                {
                    OneCConfigurationElement elem = new OneCConfigurationElement();
                    XmlAttribute attr = conf.Attributes["name"];

                    // Entries without a non-empty name or id are skipped.
                    if (attr == null || string.IsNullOrEmpty(attr.Value))
                        continue;
                    elem.Name = attr.Value;

                    attr = conf.Attributes["id"];
                    if (attr == null || string.IsNullOrEmpty(attr.Value))
                        continue;

                    elem.ID = attr.Value;

                    attr = conf.Attributes["MainFilePath"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.MainFilePath = attr.Value;

                    attr = conf.Attributes["OneCConfigName"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.OneCConfigName = attr.Value;

                    attr = conf.Attributes["OneCConfigVersion"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.OneCConfigVersion = attr.Value;

                    attr = conf.Attributes["SettingsFile"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.SettingsFile = attr.Value;

                    // Only the exact text "True" turns OnlineSupport on, and only "False" turns
                    // BatchSupport off. So "true" and "false" give OnlineSupport false and
                    // BatchSupport true.
                    attr = conf.Attributes["OnlineSupport"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.OnlineSupport = attr.Value == "True";
                    else
                        elem.OnlineSupport = false;

                    attr = conf.Attributes["BatchSupport"];
                    if (attr != null && !string.IsNullOrEmpty(attr.Value))
                        elem.BatchSupport = attr.Value != "False";
                    else
                        elem.BatchSupport = true;

                    // Each Support child gives one entry: <Support
                    // TemplateName="t1">Mini</Support> yields Name Mini and template t1.
                    // ListViewConfigurationItem matches these names.
                    foreach (XmlNode type in conf.ChildNodes)
                        if (type != null && type.Name == "Support")
                        {
                            SupportedTypes st = new SupportedTypes();
                            attr = type.Attributes["TemplateName"];
                            if (attr != null && !string.IsNullOrEmpty(attr.Value))
                                st.TemplateName = attr.Value;

                            st.Name = type.InnerText;
                            elem.SupportTypes.Add(st);
                        }
                    returnList.Add(elem);
                }
            }
            return returnList;
        }
    }

    /// <summary>
    /// One edition a configuration supports, with the template name given for it.
    /// </summary>
    public class SupportedTypes
    {
        public string Name { get; set; }

        public string TemplateName { get; set; }
    }
}
