/*
 * Keeps the program's string settings in one shared instance, read from an XML file of Option
 * elements with Name and Value attributes and written back whole. GetConfig builds a fresh
 * instance from the defaults and lays the file's entries over it, then swaps the shared reference,
 * so callers holding an older instance keep their copy. SetConfig makes the given instance shared
 * before writing, so it stays in use even if the write fails. Static and instance members share
 * one lock, and failures go to AppLog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NorviRix
{
    /// <summary>
    /// The application settings: named string options kept in NorviRix/AppConfig.xml under the
    /// user's application-data folder. One shared instance is loaded; all access is locked.
    /// </summary>
    public class AppConfig
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until the first GetConfig or SetConfig call.
        /// </summary>
        private static AppConfig _config;

        /// <summary>
        /// Each new instance starts with these eight entries, all stored as strings.
        /// </summary>
        private Dictionary<string, string> _options = new Dictionary<string, string>
        {
            { "alertMsgEnable",   "True" },
            { "alertFlashIcon",   "True" },
            { "alertAudible",     "False" },
            { "alertMsgOpacity",  "90" },
            { "alertMsgDuration", "10" },
            { "queryInterval",    "1000" },
            { "queryTimeout",     "60" },
            { "launchOnStartup",  "False" }
        };

        /// <summary>
        /// The folder that holds AppConfig.xml and the application log.
        /// </summary>
        public static string ConfigFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorviRix"); }
        }

        private static string ConfigFile
        {
            get { return Path.Combine(ConfigFolder, "AppConfig.xml"); }
        }

        /// <summary>
        /// The constructor is private, so within this class new instances are created only by
        /// GetConfig.
        /// </summary>
        private AppConfig()
        {
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The loaded settings; bReload reads the file again. Options the file lacks keep their
        /// defaults.
        /// </summary>
        public static AppConfig GetConfig(bool bReload)
        {
            lock (_lock)
            {
                if ((_config == null) || bReload)
                {
                    AppConfig config = new AppConfig();
                    try
                    {
                        if (File.Exists(ConfigFile))
                        {
                            foreach (XElement option in XDocument.Load(ConfigFile).Root.Elements("Option"))
                            {
                                // A later Option with the same Name overwrites an earlier one, and
                                // a missing Value attribute stores null. A missing Name throws and
                                // ends the loop, but entries already read stay in place.
                                config._options[(string)option.Attribute("Name")] = (string)option.Attribute("Value");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppLog.Error("AppConfig.GetConfig - {0}", e.Message);
                    }
                    // This runs even after an error, so the shared instance becomes the defaults
                    // plus whatever was read before the failure.
                    _config = config;
                }
                return _config;
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// Saves the settings and makes them the loaded ones.
        /// </summary>
        public static void SetConfig(AppConfig config)
        {
            lock (_lock)
            {
                _config = config;
                try
                {
                    Directory.CreateDirectory(ConfigFolder);
                    // Every entry is written, including defaults that were never changed.
                    new XDocument(new XElement("AppConfig",
                                               config._options.Select(x => new XElement("Option",
                                                                                        new XAttribute("Name", x.Key),
                                                                                        new XAttribute("Value", x.Value))))).Save(ConfigFile);
                }
                catch (Exception e)
                {
                    AppLog.Error("AppConfig.SetConfig - {0}", e.Message);
                }
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>
        /// The option's value, or null when it was never set.
        /// </summary>
        public string GetOption(string name)
        {
            lock (_lock)
            {
                string value;
                return _options.TryGetValue(name, out value) ? value : null;
            }
        }

        public void SetOption(string name, string value)
        {
            lock (_lock)
            {
                // This changes only this instance in memory, and SetConfig must be called to save
                // it.
                _options[name] = value;
            }
        }
    }
}
