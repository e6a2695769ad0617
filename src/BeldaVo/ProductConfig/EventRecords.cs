using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Xml;

namespace BeldaVo.ProductConfig
{
    internal static class EventRecords
    {
        // Returns the records of the Windows event log that the query selects.
        internal static IEnumerable<EventRecord> GetEventRecords(string logName, string query)
        {
            List<EventRecord> records = new List<EventRecord>();
            using (EventLogReader reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, query)))
            {
                for (EventRecord record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    records.Add(record);
                }
            }
            return records;
        }

        // Returns the event's EventData values by their Name.
        internal static Dictionary<string, string> GetCEEmentAttributes(EventRecord record)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(record.ToXml());
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("e", "http://schemas.microsoft.com/win/2004/08/events/event");

            Dictionary<string, string> attributes = new Dictionary<string, string>();
            foreach (XmlNode data in doc.SelectNodes("/e:Event/e:EventData/e:Data[@Name]", ns))
            {
                attributes[data.Attributes["Name"].Value] = data.InnerText;
            }
            return attributes;
        }
    }
}
