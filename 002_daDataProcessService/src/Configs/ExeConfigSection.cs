/*
 * Defines the ExeConfig configuration section: a Lines collection in which each entry describes
 * one external program to run on a schedule. ExecuteService.Init copies every entry into its own
 * list. ProcessConfig then reads the configured attributes each cycle and writes run state back
 * into the same element objects. dateLastRun and ConsecutiveFailCount are plain fields rather than
 * config attributes, so they live only in memory and start over whenever the process starts.
 */
using System;
using System.Configuration;

namespace da_DataProcessService.Configs
{
    /// <summary>
    /// A custom configuration section.
    /// </summary>
    public class ExeConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("Lines")]
        public ExeElementCollection Lines
        {
            get { return (ExeElementCollection)this["Lines"]; }
        }
    }

    /// <summary>
    /// The collection of related subelements in your config.
    /// </summary>
    [ConfigurationCollection(typeof(ExeElementCollection))]
    public class ExeElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ExeElement();
        }

        /// <summary>
        /// Each entry is identified by its required Key attribute.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ExeElement)element).Key;
        }

        /// <summary>
        /// Returns entries by position, in the order the base collection holds them.
        /// </summary>
        public ExeElement this[int idx]
        {
            get { return (ExeElement)BaseGet(idx); }
        }
    }

    /// <summary>
    /// The subelement of your config.
    /// </summary>
    public class ExeElement : ConfigurationElement
    {
        [ConfigurationProperty("Key", DefaultValue = "", IsKey = true, IsRequired = true)]
        public string Key
        {
            get { return (string)this["Key"]; }
            set { this["Key"] = value; }
        }

        /// <summary>
        /// Passed to Process.Start as the FileName; if it is left at its empty default,
        /// Process.Start throws and the run counts as a failure.
        /// </summary>
        [ConfigurationProperty("Path", DefaultValue = "", IsKey = false, IsRequired = false)]
        public string Path
        {
            get { return (string)this["Path"]; }
            set { this["Path"] = value; }
        }

        [ConfigurationProperty("CmdLine", DefaultValue = "", IsKey = false, IsRequired = true)]
        public string CmdLine
        {
            get { return (string)this["CmdLine"]; }
            set { this["CmdLine"] = value; }
        }

        /// <summary>
        /// Parsed by ExecuteService.ActualExecutionTime, and only its time of day is used; the
        /// default is midnight.
        /// </summary>
        [ConfigurationProperty("ExecutionTime", DefaultValue = "12:00 AM", IsKey = false, IsRequired = true)]
        public string ExecutionTime
        {
            get { return (string)this["ExecutionTime"]; }
            set { this["ExecutionTime"] = value; }
        }

        /// <summary>
        /// Days between runs; it is also the step used to back-date the calculated last run on the
        /// first cycle.
        /// </summary>
        [ConfigurationProperty("ExecutionFrequencyDays", DefaultValue = 1, IsKey = false, IsRequired = true)]
        public int ExecutionFrequencyDays
        {
            get { return (int)this["ExecutionFrequencyDays"]; }
            set { this["ExecutionFrequencyDays"] = value; }
        }

        /// <summary>
        /// MinValue means nothing has run in this process yet, which sends ProcessConfig down its
        /// first-run path.
        /// </summary>
        private DateTime _dtLastRun = DateTime.MinValue;
        public DateTime dateLastRun
        {
            get { return _dtLastRun; }
            set { _dtLastRun = value; }
        }

        [ConfigurationProperty("Verbose", DefaultValue = false, IsKey = false, IsRequired = false)]
        public bool Verbose
        {
            get { return (bool)this["Verbose"]; }
            set { this["Verbose"] = value; }
        }

        [ConfigurationProperty("Enabled", DefaultValue = true, IsKey = false, IsRequired = false)]
        public bool Enabled
        {
            get { return (bool)this["Enabled"]; }
            set { this["Enabled"] = value; }
        }

        /// <summary>
        /// Once this many failures in a row have built up, each further failure sends an error
        /// mail; with the default of 1, the first failure already alerts.
        /// </summary>
        [ConfigurationProperty("ConsecutiveFailThreshhold", DefaultValue = 1, IsKey = false, IsRequired = false)]
        public int ConsecutiveFailThreshhold
        {
            get { return (int)this["ConsecutiveFailThreshhold"]; }
            set { this["ConsecutiveFailThreshhold"] = value; }
        }

        /// <summary>
        /// When the count reaches this, a shutdown mail goes out and the line is skipped on every
        /// later cycle.
        /// </summary>
        [ConfigurationProperty("ConsecutiveFailLimit", DefaultValue = 10, IsKey = false, IsRequired = false)]
        public int ConsecutiveFailLimit
        {
            get { return (int)this["ConsecutiveFailLimit"]; }
            set { this["ConsecutiveFailLimit"] = value; }
        }

        /// <summary>
        /// Reset to 0 after any successful run and never written back to the config file.
        /// </summary>
        private int _iConsecutiveFailCount = 0;
        public int ConsecutiveFailCount
        {
            get { return _iConsecutiveFailCount; }
            set { _iConsecutiveFailCount = value; }
        }
    }
}
