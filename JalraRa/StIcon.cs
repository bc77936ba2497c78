using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace JalraRa
{
    /// <summary>The product icon, embedded in the library (StIcon.ico).</summary>
    public static class StIcon
    {
        private const string ResourceName = "JalraRa.StIcon.ico";

        /// <summary>Bytes of the icon file; null when it is missing.</summary>
        public static byte[] GetBytes()
        {
            using (Stream stream = typeof(StIcon).Assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null) return null;
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>Sets the icon on the form; a form keeps its own icon when this one can't be read.</summary>
        public static void Set(Form form)
        {
            try
            {
                byte[] bytes = GetBytes();
                if (bytes != null) form.Icon = new Icon(new MemoryStream(bytes));
            }
            catch (Exception) { }
        }
    }
}
