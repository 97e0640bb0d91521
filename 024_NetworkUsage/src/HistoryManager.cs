using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ToolboxCommon;

namespace NetworkUsage
{
    /// <summary>
    /// The traffic of one network on one day.
    /// </summary>
    public class NetworkInfoEntry
    {
        /// <summary>
        /// The ChannelId in its string form.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ulong Sent { get; set; }
        public ulong Received { get; set; }
        public NetworkChannelType Type { get; set; }
    }

    /// <summary>
    /// The entries of one day.
    /// </summary>
    public class DataEntriesList
    {
        public DateTime Timestamp { get; set; }
        public List<NetworkInfoEntry> Entries { get; set; } = new List<NetworkInfoEntry>();

        public static DataEntriesList createNew(DateTime tm)
        {
            return new DataEntriesList { Timestamp = tm };
        }
    }

    /// <summary>
    /// The daily history, one list per day, kept in an XML file; called from the Observer's worker only.
    /// </summary>
    internal static class HistoryManager
    {
        internal static string HistoryFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                          CommonDefines.AppDataFolderName, "NetworkUsage", "history.xml");

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<DataEntriesList>));

        private static List<DataEntriesList> load()
        {
            try
            {
                if (File.Exists(HistoryFile))
                    using (var stream = File.OpenRead(HistoryFile))
                        return (List<DataEntriesList>)_serializer.Deserialize(stream);
            }
            catch (Exception e)
            {
                Logging.LOG("Network usage history unreadable: " + e.Message);
            }
            return new List<DataEntriesList>();
        }

        internal static DataEntriesList getWorkingEntryForDay(DateTime day)
        {
            return load().FirstOrDefault(x => x.Timestamp.Date == day.Date) ?? DataEntriesList.createNew(day);
        }

        /// <summary>
        /// Stores the networks' totals as the entry of the list's day, in place of the one stored.
        /// </summary>
        internal static void updateEntries(DataEntriesList list, List<NetworkChannelInfo> networks)
        {
            list.Entries = networks.Select(n => new NetworkInfoEntry
            {
                ID = n.Id.ToString(), Name = n.Name, Description = n.Description, Sent = n.Sent, Received = n.Received, Type = n.Type
            }).ToList();
            var all = load();
            all.RemoveAll(x => x.Timestamp.Date == list.Timestamp.Date);
            all.Add(list);
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
            using (var stream = File.Create(HistoryFile))
                _serializer.Serialize(stream, all.OrderBy(x => x.Timestamp).ToList());
        }

        /// <summary>
        /// Writes the whole history as CSV, one line per day and network.
        /// </summary>
        internal static void exportData(string fileName)
        {
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine("Date,Network,Description,Type,Sent,Received");
                foreach (var day in load().OrderBy(x => x.Timestamp))
                    foreach (var e in day.Entries)
                        writer.WriteLine(string.Join(",", day.Timestamp.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), csv(e.Name), csv(e.Description),
                                                     e.Type, e.Sent.ToString(CultureInfo.InvariantCulture), e.Received.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private static string csv(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
