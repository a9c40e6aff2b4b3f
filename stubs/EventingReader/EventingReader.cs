// Stand-in for System.Diagnostics.Eventing.Reader, which Mono does not have: just the members that
// NorviRix's Program calls, over System.Diagnostics.EventLog. An exported log is an XML file of
// <Event Id Level TimeCreated>message</Event> elements, which EventLogReader reads back.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public enum StandardEventLevel
    {
        LogAlways = 0,
        Critical = 1,
        Error = 2,
        Warning = 3,
        Informational = 4,
        Verbose = 5
    }

    public class EventLogSession : IDisposable
    {
        /// <summary>
        /// Removes every entry of the named log.
        /// </summary>
        public void ClearLog(string logName)
        {
            using (EventLog eventLog = new EventLog(logName))
            {
                eventLog.Clear();
            }
        }

        /// <summary>
        /// Writes every entry of the named log to a new file; a file that exists is refused. The
        /// query is not applied.
        /// </summary>
        public void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath)
        {
            if (File.Exists(targetFilePath))
            {
                throw new IOException("The file exists: " + targetFilePath);
            }

            using (EventLog eventLog = new EventLog(path))
            {
                XElement events = new XElement("Events");
                foreach (EventLogEntry entry in eventLog.Entries)
                {
                    events.Add(new XElement("Event",
                                            new XAttribute("Id", entry.InstanceId),
                                            new XAttribute("Level", (int)ToLevel(entry.EntryType)),
                                            new XAttribute("TimeCreated", entry.TimeGenerated.ToString("o", CultureInfo.InvariantCulture)),
                                            entry.Message));
                }
                using (FileStream file = new FileStream(targetFilePath, FileMode.CreateNew))
                {
                    new XDocument(events).Save(file);
                }
            }
        }

        private static StandardEventLevel ToLevel(EventLogEntryType entryType)
        {
            switch (entryType)
            {
                case EventLogEntryType.Error:       return StandardEventLevel.Error;
                case EventLogEntryType.Warning:     return StandardEventLevel.Warning;
                case EventLogEntryType.Information: return StandardEventLevel.Informational;
                default:                            return StandardEventLevel.LogAlways;
            }
        }

        public void Dispose()
        {
        }
    }

    public abstract class EventRecord : IDisposable
    {
        public abstract int Id { get; }
        public abstract byte? Level { get; }
        public abstract DateTime? TimeCreated { get; }
        public abstract string FormatDescription();

        public void Dispose()
        {
        }
    }

    public class EventLogRecord : EventRecord
    {
        private readonly XElement _event;

        internal EventLogRecord(XElement eventElement)
        {
            _event = eventElement;
        }

        public override int Id { get { return (int)_event.Attribute("Id"); } }
        public override byte? Level { get { return (byte)(int)_event.Attribute("Level"); } }
        public override DateTime? TimeCreated
        {
            get { return DateTime.Parse((string)_event.Attribute("TimeCreated"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
        }

        public override string FormatDescription()
        {
            return _event.Value;
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly IEnumerator<XElement> _events;

        /// <summary>
        /// Reads a file written by EventLogSession.ExportLogAndMessages.
        /// </summary>
        public EventLogReader(string path, PathType pathType)
        {
            _events = XDocument.Load(path).Root.Elements("Event").ToList().GetEnumerator();
        }

        /// <summary>
        /// The next event, or null after the last.
        /// </summary>
        public EventRecord ReadEvent()
        {
            return _events.MoveNext() ? new EventLogRecord(_events.Current) : null;
        }

        public void Dispose()
        {
        }
    }
}
