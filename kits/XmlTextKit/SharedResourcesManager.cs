using System;
using System.Drawing;
using System.IO;
using System.Net;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlTextKit
{
    /// <summary>
    /// Access to resources that live outside the project (web images).
    /// </summary>
    public class SharedResourcesManager
    {
        /// <summary>Downloads an http(s) image; null when it cannot be fetched or is no image.</summary>
        public Image GetImage(IUrl url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The stream must stay open for the life of the image.
                    return Image.FromStream(new MemoryStream(client.DownloadData(url.ToString())));
                }
            }
            catch (Exception e) when (e is WebException || e is ArgumentException || e is NotSupportedException || e is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
