/*
 * Defines packet types that share one pattern: write lets PacketBase emit the command header and
 * then appends the packet's fields, and read consumes the header and parses the same fields in the
 * same order. TextPacket frames UTF-8 text with a 4-byte byte count. UpdaterPacket and
 * DctDataPacket reuse it by turning a dictionary into JSON text just before writing and back just
 * after reading, while ImagePacket carries encoded or raw image bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Windows.Media;

namespace ToolboxCommon.Communication {
    /// <summary>
    /// Text only carries the data here: it is rebuilt from DownloadFileVersion on every write, and
    /// on read the dictionary is replaced by the parsed JSON, which drops any earlier entries.
    /// </summary>
    [CreateOnAnswer(Commands.Updater)]
    public class UpdaterPacket : TextPacket
    {
        public Dictionary<string, string> DownloadFileVersion = new Dictionary<string, string> { };
        public UpdaterPacket() : base(Commands.Updater)
        {
        }

        public override void write(Stream outStream)
        {
            Text = new JavaScriptSerializer()
                .Serialize(DownloadFileVersion);
            base.write(outStream);
        }

        public override void read(Stream inStream)
        {
            base.read(inStream);
            DownloadFileVersion = new JavaScriptSerializer()
                .Deserialize<Dictionary<string, string>>(Text);
        }
    }
    //Packet data structure:
    /* 0 byte                        4 byte                   *BytesOfText
     * [       uint CommandMagic     ][    uint StringLenght  ][ UTF8_STRING                       ]     
     */
    [CreateOnAnswer(Commands.Text)]
    public class TextPacket : PacketBase {

        public TextPacket(Commands cmd) : base(cmd) {
        }

        public TextPacket() : base(Commands.Text) {
        }

        public override void read(Stream inStream)
        {
            base.read(inStream);
            // The length comes from one Read into a 4-byte buffer and is decoded by BitConverter
            // in the machine's byte order, the same order write uses.
            byte[] buffer = new byte[4];
            inStream.Read(buffer, 0, 4);
            byte[] data = readBytes(inStream, BitConverter.ToInt32(buffer, 0));
            Text = Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Gathers length bytes in reads of at most 81920, so a large declared length allocates no
        /// big buffer up front. It stops early when the stream returns no data, which gives a
        /// shorter array. Length 0 yields an empty array, and 200000 asks for 81920, 81920, then
        /// 36160 when each read fills.
        /// </summary>
        private static byte[] readBytes(Stream inStream, int length) {
            if (length < 0)
                throw new InvalidDataException("Invalid data length");
            using (var ms = new MemoryStream()) {
                var chunk = new byte[Math.Min(length, 81920)];
                int remaining = length;
                while (remaining > 0) {
                    int read = inStream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    if (read <= 0)
                        break;
                    ms.Write(chunk, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }

        public override void write(Stream outStream)
        {
            base.write(outStream);
            // Text must be set first, because GetBytes throws on null and a new TextPacket has
            // Text null. The prefix counts bytes, not characters: "hé" encodes to 3 bytes, so 03
            // 00 00 00 is written before them on a little-endian machine.
            byte[] data = Encoding.UTF8.GetBytes(Text);
            byte[] length = BitConverter.GetBytes(data.Length);
            outStream.Write(length, 0, length.Length);
            outStream.Write(data, 0, data.Length);
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// Wire form after the header is one format byte, then width, height, dpiX and dpiY as four
    /// 4-byte values for Raw only, then an int length and the bytes. asPng, asTiff or asRawData
    /// must fill the data before write, since _imageData starts null.
    /// </summary>
    [CreateOnAnswer(Commands.ImageData)]
    public class ImagePacket : PacketBase {
        protected byte[] _imageData = null;
        protected ImageFormats _imageFormat = ImageFormats.Png;
        protected ImageInfo _info;
        protected struct ImageInfo {
            internal int width;
            internal int height;
            internal float dpiX;
            internal float dpiY;
        }

        public ImagePacket() : base(Commands.ImageData) {            
        }

        public override void read(Stream inStream) {
            base.read(inStream);
            // The format byte decides whether the 16-byte ImageInfo block follows.
            _imageFormat = (ImageFormats)inStream.ReadByte();
            var reader = new BinaryReader(inStream);
            if (_imageFormat == ImageFormats.Raw) {
                _info = new ImageInfo {
                    width = reader.ReadInt32(),
                    height = reader.ReadInt32(),
                    dpiX = reader.ReadSingle(),
                    dpiY = reader.ReadSingle()
                };                    
            }
            int length = reader.ReadInt32();
            _imageData = readBytes(inStream, length);
        }

        private static byte[] readBytes(Stream inStream, int length) {
            if (length < 0)
                throw new InvalidDataException("Invalid data length");
            using (var ms = new MemoryStream()) {
                var chunk = new byte[Math.Min(length, 81920)];
                int remaining = length;
                while (remaining > 0) {
                    int read = inStream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    if (read <= 0)
                        break;
                    ms.Write(chunk, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }

        public override void write(Stream outStream) {
            base.write(outStream);
            outStream.WriteByte((byte)_imageFormat);
            var writer = new BinaryWriter(outStream);
            if (_imageFormat == ImageFormats.Raw) {
                writer.Write(_info.width);
                writer.Write(_info.height);
                writer.Write(_info.dpiX);
                writer.Write(_info.dpiY);
            }

            writer.Write(_imageData.Length);
            outStream.Write(_imageData, 0, _imageData.Length);
        }

        public ImageSource Image {
            get {
                switch (_imageFormat) {
                    case ImageFormats.Png:
                    case ImageFormats.Tiff: {
                            var img = new BitmapImage();
                            img.BeginInit();
                            img.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            // OnLoad decodes the stream during EndInit, so the MemoryStream is not
                            // needed afterwards, and Freeze lets the image be used from other
                            // threads.
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.UriSource = null;
                            img.StreamSource = new MemoryStream(_imageData);
                            img.EndInit();
                            img.Freeze();
                            return img;                            
                        }

                    case ImageFormats.Raw: {
                            // Raw bytes are read as Bgra32 whatever format asRawData copied, with
                            // a stride of width * 4, so a 100-pixel-wide image needs 400 bytes per
                            // row. Other formats fall through to null.
                            var wb = new WriteableBitmap(_info.width, _info.height, _info.dpiX, _info.dpiY, PixelFormats.Bgra32, null);
                            wb.WritePixels(new Int32Rect(0, 0, _info.width, _info.height), _imageData, _info.width * (wb.Format.BitsPerPixel / 8), 0);
                            return wb;
                        }
                }
                return null;
            }
        }

        public void asPng(BitmapSource data) {            
            var encoder = new PngBitmapEncoder();
            _imageFormat = ImageFormats.Png;
            prepareImageData(encoder, data);                     
        }

        public void asTiff(BitmapSource data) {
            var encoder = new TiffBitmapEncoder();
            _imageFormat = ImageFormats.Tiff;
            encoder.Compression = TiffCompressOption.None;
            prepareImageData(encoder, data);            
        }

        public void asRawData(BitmapSource data) {
            _imageFormat = ImageFormats.Raw;
            _info = new ImageInfo();
            _info.width = data.PixelWidth;
            _info.height = data.PixelHeight;
            _info.dpiX = (float)data.DpiX;
            _info.dpiY = (float)data.DpiY;
            // Stride is the number of bytes per row: a 10-pixel row at 24 bits per pixel gives 10
            // * 24 / 8 = 30, and the buffer holds height times that.
            int stride = data.PixelWidth * data.Format.BitsPerPixel / 8;
            _imageData = new byte[data.PixelHeight * stride];
            data.CopyPixels(_imageData, stride, 0);
        }

        private void prepareImageData(BitmapEncoder encoder, BitmapSource data) {
            // Each caller makes a fresh encoder, so it holds exactly this one frame.
            encoder.Frames.Add(BitmapFrame.Create(data));
            using (var imgStream = new MemoryStream()) {
                encoder.Save(imgStream);
                imgStream.Position = 0;
                _imageData = imgStream.ToArray();
            }
        }

        public enum ImageFormats { Png, Raw, Tiff };
    }

    /// <summary>
    /// Kind travels as one byte after the header.
    /// </summary>
    [CreateOnAnswer(Commands.GetAgentInfo)]
    public class GetAgentInfoPacket : PacketBase {
        public enum InfoKind : byte {
            None,
            Windows
        }

        public GetAgentInfoPacket() : this(InfoKind.None) {
        }

        public GetAgentInfoPacket(InfoKind info) : base(Commands.GetAgentInfo) {
            Kind = info;
        }

        public override void read(Stream inStream) {
            base.read(inStream);
            Kind = (InfoKind)inStream.ReadByte();
        }

        public override void write(Stream outStream) {
            base.write(outStream);
            outStream.WriteByte((byte)Kind);
        }

        public InfoKind Kind { get; set; }
    }

    /// <summary>
    /// Each handle goes out as 8 bytes after a 4-byte count, so 32-bit and 64-bit processes agree
    /// on the size; two handles take 4 + 16 = 20 bytes.
    /// </summary>
    [CreateOnAnswer(Commands.AgentWindows)]
    public class AgentWindowsPacket : PacketBase {
        public AgentWindowsPacket() : this(null) {
        }

        /// <summary>
        /// A null list becomes an empty one, so Handles is never null and write can always take its
        /// Count.
        /// </summary>
        public AgentWindowsPacket(List<IntPtr> winHandles) : base(Commands.AgentWindows) {
            if (winHandles == null)
                Handles = new List<IntPtr>();
            else
                Handles = winHandles;
        }

        public override void read(Stream inStream) {
            base.read(inStream);
            byte[] buffer = new byte[8];

            inStream.Read(buffer, 0, 4);
            int count = BitConverter.ToInt32(buffer, 0);
            Handles = new List<IntPtr>();
            // Adding stops once a read returns fewer than 8 bytes, so the list can be shorter than
            // the count.
            for (int i = 0; i < count; i++) {
                if (inStream.Read(buffer, 0, 8) < 8)
                    break;
                var h = new IntPtr(BitConverter.ToInt64(buffer, 0));
                Handles.Add(h);
            }
        }

        public override void write(Stream outStream) {
            base.write(outStream);

            var lengthBuf = BitConverter.GetBytes(Handles.Count);
            outStream.Write(lengthBuf, 0, 4);
            foreach (var handle in Handles) {
                var idBuf = BitConverter.GetBytes(handle.ToInt64());
                outStream.Write(idBuf, 0, 8);
            }
        }

        public List<IntPtr> Handles { get; private set; }
    }

    /// <summary>
    /// Values is sent as a 4-byte int after the header, since Marshal.SizeOf(int) is 4.
    /// </summary>
    [CreateOnAnswer(Commands.GetIpnInfo)]
    public class GetIpnInfoPacket : PacketBase {
        [Flags]
        public enum RequestValues {
            None        = 0,
            CanShowIpn  = 1,
            AppId       = 1 << 1,
            AppName     = 1 << 2,
            Icon        = 1 << 3,
            IsTrialState = 1 << 4,
            /// <summary>
            /// ALL sets the low 20 bits, which is 1048575; that covers the five named flags and 15
            /// unnamed bits.
            /// </summary>
            ALL         = (1 << 20) - 1
        }

        public RequestValues Values { get; set; }
        public GetIpnInfoPacket() : this(RequestValues.None) {
        }

        public GetIpnInfoPacket(RequestValues rv) : base(Commands.GetIpnInfo) {
            Values = rv;
        }

        public override void read(Stream inStream) {
            base.read(inStream);
            var buffer = new byte[Marshal.SizeOf(typeof(int))];
            inStream.Read(buffer, 0, buffer.Length);
            Values = (RequestValues)BitConverter.ToInt32(buffer, 0);
        }

        public override void write(Stream outStream) {
            base.write(outStream);
            var buffer = BitConverter.GetBytes((int)Values);
            outStream.Write(buffer, 0, buffer.Length);
        }
    }

    /// <summary>
    /// Carries a string-keyed dictionary as JSON text. write serializes _data into Text before the
    /// text framing, and read replaces _data with the parsed result, so references to the old
    /// dictionary go stale. With a protected constructor and no CreateOnAnswer attribute, only
    /// subclasses are created.
    /// </summary>
    public class DctDataPacket : TextPacket {
        protected Dictionary<string, object> _data = new Dictionary<string, object>();

        protected DctDataPacket(Commands cmd) : base(cmd) {
        }

        public override void write(Stream outStream) {
            Text = new JavaScriptSerializer().Serialize(_data);
            base.write(outStream);
        }
        
        public override void read(Stream inStream) {
            base.read(inStream);
            _data = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Text);
        }
    }

    /// <summary>
    /// Each property reads its key from _data with null or false passed as the fallback, and writes
    /// that key on set; Data hands out the live dictionary, not a copy.
    /// </summary>
    [CreateOnAnswer(Commands.IpnInfoValues)]
    public class IpnInfoValuesPacket : DctDataPacket {
        public Dictionary<string, object> Data => _data;
        public IpnInfoValuesPacket() : base(Commands.IpnInfoValues) {
        }

        public string AppId {
            get { return _data.get<string>("AppId", null); }
            set { _data.set("AppId", value); }
        }

        public string AppName {
            get { return _data.get<string>("AppName", null); }
            set { _data.set("AppName", value); }
        }

        public string IconPath {
            get { return _data.get<string>("IconPath", null); }
            set { _data.set("IconPath", value); }
        }

        public bool CanShowIpn
        {
            get { return _data.get<bool>("CanShowIpn", false); }
            set { _data.set("CanShowIpn", value); }
        }
        public bool IsInTrial {
            get { return _data.get<bool>("IsInTrial", false); }
            set { _data.set("IsInTrial", value); }
        }
    }
}
