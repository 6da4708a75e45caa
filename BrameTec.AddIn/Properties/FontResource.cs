using System;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrameTec.AddIn.Properties
{
    /// <summary>
    /// The fonts embedded in the add-in (Open Sans), loaded once into a private collection.
    /// </summary>
    internal static class FontResource
    {
        private static PrivateFontCollection fonts;

        public static PrivateFontCollection Fonts
        {
            get
            {
                if (fonts == null)
                {
                    byte[] data;
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BrameTec.AddIn.Resources.OpenSans-Regular.ttf"))
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        data = memory.ToArray();
                    }
                    // The collection reads the font from this memory for as long as it lives, so
                    // it is never freed.
                    IntPtr fontData = Marshal.AllocCoTaskMem(data.Length);
                    Marshal.Copy(data, 0, fontData, data.Length);
                    fonts = new PrivateFontCollection();
                    fonts.AddMemoryFont(fontData, data.Length);
                }
                return fonts;
            }
        }
    }
}
