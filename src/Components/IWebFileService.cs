/*
 * Works with files addressed by URI: it downloads to a named file, reads raw bytes, reads file
 * info, or returns bytes together with a file name and media type.
 */
namespace VELVITO.Library.Components
{
    using System;
    using AvalancheX.Library.Common;

    public interface IWebFileService
    {
        void DownloadFile(Uri uri, string fileName);

        AvalancheX.Library.Common.WebFileInfo GetInfo(Uri uri);

        /// <summary>
        /// Lets callers check the URI scheme before using the other members.
        /// </summary>
        bool IsUriSchemeSupported(Uri uri);

        byte[] ReadAllBytes(Uri uri);

        (byte[] file, string fileName, string mediaType) GetFile(Uri uri);
    }
}
