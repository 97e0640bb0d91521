/*
 * Lets a WPF bitmap travel through .NET runtime serialization by storing it as PNG bytes.
 * GetObjectData encodes Thumbnail into a byte array under the key "Thumbnail", and the
 * serialization constructor decodes that array back into its first frame. A failure in either
 * direction is swallowed and leaves the image out.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace DownloaderCommon
{
    /// <summary>
    /// This class is used for serializing\deserializing thumbnails using PNG encoder in a more stable than
    /// ordinary formatter.
    /// </summary>
    [Serializable]
    public class ThumbnailWrap : ISerializable
    {
        public BitmapSource Thumbnail { get; set; }

        public ThumbnailWrap(System.Windows.Media.ImageSource src)
        {
            // An ImageSource that is not a BitmapSource, such as a drawing image, leaves Thumbnail
            // null.
            Thumbnail = src as BitmapSource;
        }

        public ThumbnailWrap(SerializationInfo info, StreamingContext context)
        {
            byte[] Blob = info.GetValue("Thumbnail", typeof(byte[])) as byte[];
            if (Blob != null)
            {
                try
                {
                    using (MemoryStream BlobStream = new MemoryStream(Blob, false))
                    {
                        // OnLoad decodes the whole image at once, so the frame stays usable after
                        // the memory stream is disposed.
                        PngBitmapDecoder enc = new PngBitmapDecoder(BlobStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        if (enc.Frames.Count > 0)
                        {
                            Thumbnail = enc.Frames[0];
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                if (Thumbnail != null)
                {
                    byte[] Blob = null;
                    using (MemoryStream BlobStream = new MemoryStream())
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(Thumbnail));
                        encoder.Save(BlobStream);

                        // The encoded bytes are copied out in one read from position 0 of the
                        // stream the encoder filled.
                        int length = (int)BlobStream.Length;
                        Blob = new byte[length];
                        BlobStream.Position = 0;
                        BlobStream.Read(Blob, 0, length);
                    }

                    if (Blob != null)
                    {
                        info.AddValue("Thumbnail", Blob, typeof(byte[]));
                    }
                }
            }
            catch
            {
            }
        }
    }
}
