/*
 * Reports progress details as named entries in the JSON dictionary. The Details flags are stored
 * as an int, and Count, Id, Url, Error and NeedRecheck each sit under their own key, with 0, null
 * or the default DateTime passed to get as the fallback.
 */
using System.Web.Script.Serialization;
using System;

namespace ToolboxCommon.Communication {
    [CreateOnAnswer(Commands.UpdateIpnInfo)]
    public class UpdateIpnInfoPacket : DctDataPacket {
        /// <summary>
        /// Flags combine by bits, so IpnReceived | IpnShown stores 3.
        /// </summary>
        [Flags]
        public enum InfoDetails {
            None        = 0,
            IpnReceived = 1,
            IpnShown    = 1 << 1,
            IpnClicked  = 1 << 2,
            SwpError    = 1 << 3
        }

        public UpdateIpnInfoPacket() : base(Commands.UpdateIpnInfo) {
        }

        public InfoDetails Details {
            get { return (InfoDetails)_data.get<int>("Details", 0); }
            set { _data.set("Details", (int)value); }
        }

        public int Count {
            get { return _data.get<int>("Count", 0); }
            set { _data.set("Count", value); }
        }

        public long Id {
            get { return _data.get<long>("Id", 0); }
            set { _data.set("Id", value); }
        }

        public string Url {
            get { return _data.get<string>("Url", null); }
            set { _data.set("Url", value); }
        }

        public string Error {
            get { return _data.get<string>("Error", null); }
            set { _data.set("Error", value); }
        }

        public DateTime NeedRecheck {
            get { return _data.get<DateTime>("NeedRecheck", default(DateTime)); }
            set { _data.set("NeedRecheck", value); }
        }
    }
}
