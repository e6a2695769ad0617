// Stand-in for the Windows event log reader (System.Diagnostics.Eventing.Reader), which Mono lacks;
// compiled into BeldaVo on builds that are not on Windows. A log is read from
// EventLogs/<log name>.xml in the program's folder, as Event Viewer saves it: an Events root
// holding Event elements. A query is a list of System/... conditions joined by "and"; values
// that read as times are compared as times.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    internal enum PathType
    {
        LogName = 1
    }

    internal class EventLogQuery
    {
        internal readonly string Path;
        internal readonly string Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }
    }

    internal class EventRecord
    {
        private readonly XElement eventElement;

        internal EventRecord(XElement eventElement)
        {
            this.eventElement = eventElement;
        }

        public string ToXml()
        {
            return eventElement.ToString(SaveOptions.DisableFormatting);
        }
    }

    internal class EventLogReader : IDisposable
    {
        private static readonly XNamespace EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";
        private static readonly Regex Condition = new Regex(@"System/([\w/@]+)\s*(>=|<=|!=|=|>|<)\s*[""']([^""']*)[""']");

        private readonly IEnumerator<XElement> events;

        public EventLogReader(EventLogQuery eventQuery)
        {
            string logFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EventLogs", eventQuery.Path + ".xml");
            MatchCollection conditions = Condition.Matches(eventQuery.Query);
            events = XDocument.Load(logFile).Root.Elements(EventNamespace + "Event")
                .Where(e => conditions.Cast<Match>().All(c => Holds(e, c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value)))
                .ToList().GetEnumerator();
        }

        public EventRecord ReadEvent()
        {
            return events.MoveNext() ? new EventRecord(events.Current) : null;
        }

        public void Dispose()
        {
        }

        private static bool Holds(XElement eventElement, string path, string op, string expected)
        {
            string[] steps = path.Split('/');
            XElement node = eventElement.Element(EventNamespace + "System");
            foreach (string step in steps.Where(s => !s.StartsWith("@")))
            {
                node = node?.Element(EventNamespace + step);
            }
            string last = steps.Last();
            string value = last.StartsWith("@") ? (string)node?.Attribute(last.Substring(1)) : node?.Value;
            if (value == null)
            {
                return false;
            }

            DateTime valueTime, expectedTime;
            int order = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out valueTime) && DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out expectedTime)
                ? valueTime.CompareTo(expectedTime)
                : string.CompareOrdinal(value, expected);
            switch (op)
            {
                case "=": return order == 0;
                case "!=": return order != 0;
                case ">=": return order >= 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                default: return order < 0;
            }
        }
    }
}
