using System;
using System.Drawing;
using TELTATRO.CoreKit;

namespace TELTATRO.CommonInterfacesKit.Brain.Graphics
{
    /// <summary>
    /// An image loaded from a file.
    /// </summary>
    public class CustomImage : IDisposable
    {
        private readonly Image mImage;

        /// <summary>
        /// Loads the image; throws when the file is missing or not an image. The flag is not used.
        /// </summary>
        public CustomImage(IUrl url, bool flag)
        {
            mImage = Image.FromFile(url.ToFileSystemPath());
        }

        /// <summary>Size of the image in pixels.</summary>
        public Size Size
        {
            get { return mImage.Size; }
        }

        /// <summary>Releases the image.</summary>
        public void Dispose()
        {
            mImage.Dispose();
        }
    }
}
