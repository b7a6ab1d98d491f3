using System;
using AvalancheX;
using AvalancheX.Library.Common;
using AvalancheX.Services;

namespace VELVITO.Library.Components
{
    /// <summary>
    /// Podpůrné metody práce se souborem na webu.
    /// </summary>
    public static class WebFileSupport
    {
        private static IWebFileService _webFileService;

        #region Konstruktory
        static WebFileSupport()
        {
            // A registered IWebFileService replaces the default. It is resolved only once, in the
            // static constructor, so a service registered later is ignored.
            _webFileService = ServiceProvider.GetService<IWebFileService>();

            if (_webFileService == null)
            {
                _webFileService = new WebFileService();
            }
        }
        #endregion

        #region Veřejné metody

        /// <summary>
        /// Downloads source on uri to specified file.
        /// </summary>
        public static void DownloadFile(Uri uri, string fileName)
        {
            _webFileService.DownloadFile(uri, fileName);
        }

        /// <summary>
        /// Gets info for source on uri.
        /// </summary>
        public static WebFileInfo GetInfo(Uri uri)
        {
            return _webFileService.GetInfo(uri);
        }

        /// <summary>
        /// Indicates, whether combination of scheme and label is supported.
        /// </summary>
        public static bool IsUriSchemeSupported(Uri uri)
        {
            return _webFileService.IsUriSchemeSupported(uri);
        }

        /// <summary>
        /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file.
        /// </summary>
        /// <returns>A byte array containing the contents of the file.</returns>
        public static byte[] ReadAllBytes(Uri uri)
        {
            return _webFileService.ReadAllBytes(uri);
        }

        /// <summary>
        /// Vrací soubor jako tuple bytu souboru, název a typ MIME.
        /// </summary>
        public static (byte[] file, string fileName, string mimeType) GetFile(Uri uri)
        {
            // The default WebFileService returns an empty name and MIME type. In that case
            // EMailSupport keeps the attachment name and MIME type from the XML.
            return _webFileService.GetFile(uri);
        }
        #endregion
    }

    /// <summary>
    /// Služba pro operace se soubory v síti.
    /// </summary>
    public class WebFileService : IWebFileService
    {
        /// <summary>
        /// Downloads source on uri to specified file.
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <param name="fileName">Name of the file.</param>
        public virtual void DownloadFile(Uri uri, string fileName)
        {
            // The virtual members let a subclass replace the file access; WebFileSupport uses
            // whichever service it resolved.
            WebFile.DownloadFile(uri, fileName);
        }

        /// <summary>
        /// Gets info for source on uri.
        /// </summary>
        public virtual WebFileInfo GetInfo(Uri uri)
        {
            return new WebFileInfo(uri);
        }

        /// <summary>
        /// Indicates, whether combination of scheme and label is supported.
        /// </summary>
        public virtual bool IsUriSchemeSupported(Uri uri)
        {
            return WebFile.IsUriSchemeSupported(uri);
        }

        /// <summary>
        /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file.
        /// </summary>
        /// <returns>A byte array containing the contents of the file.</returns>
        public virtual byte[] ReadAllBytes(Uri uri)
        {
            return WebFile.ReadAllBytes(uri);
        }

        /// <summary>
        /// Vrací soubor jako tuple bytu souboru, název a typ MIME.
        /// </summary>
        public virtual (byte[] file, string fileName, string mediaType) GetFile(Uri uri)
        {
            // Only the bytes are real here. The name and MIME type are always empty unless a
            // subclass overrides this.
            return (ReadAllBytes(uri), string.Empty, string.Empty);
        }
    }
}
