// Stand-in for Unity's Texture and Texture2D: a texture knows its size in pixels and the image bytes it came from.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] encoded;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from a PNG's IHDR chunk; null when the bytes are not a PNG.
        internal static Texture2D FromPng(byte[] data, string name = null)
        {
            if (data == null || data.Length < 24 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return null;
            int Read(int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            return new Texture2D(Read(16), Read(20)) { encoded = data, name = name ?? string.Empty };
        }
    }
}
