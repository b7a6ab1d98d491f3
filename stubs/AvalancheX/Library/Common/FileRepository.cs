// Stand-in for the AvalancheX framework (not available): the file store (temp folders, upload requests, direct uploads),
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace AvalancheX.Library.Common
{
    public static class FileRepository
    {
        /// <summary>The upload requests queued for the application server to process later.</summary>
        public static FileRequestCollection FileRequests { get; } = new FileRequestCollection();

        /// <summary>Folder under the machine's temp folder that direct uploads are stored in, one file per file id.</summary>
        private static string StoreDirectory => Path.Combine(Path.GetTempPath(), "AvalancheX.FileRepository");

        /// <summary>A new, empty folder with a random name under the temp folder.</summary>
        public static string GetRandomTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Stores the file's bytes under its id (the file <c>&lt;temp&gt;/AvalancheX.FileRepository/&lt;idFile&gt;</c>).</summary>
        public static async Task DirectUploadFileAsync(byte[] data, int idFile)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            Directory.CreateDirectory(StoreDirectory);
            await File.WriteAllBytesAsync(Path.Combine(StoreDirectory, idFile.ToString(CultureInfo.InvariantCulture)), data).ConfigureAwait(false);
        }
    }

    public enum FileRequestType
    {
        /// <summary>Upload the file found at the request's local path.</summary>
        UploadFileFromFile
    }

    /// <summary>One queued request: which file id, from which local path, what to do.</summary>
    public sealed class FileRequest
    {
        internal FileRequest(int idFile, string path, FileRequestType type)
        {
            IDFile = idFile;
            Path = path;
            Type = type;
        }

        public int IDFile { get; }
        public string Path { get; }
        public FileRequestType Type { get; }
    }

    /// <summary>The queued file requests, in the order they were added.</summary>
    public sealed class FileRequestCollection : Collection<FileRequest>
    {
        internal FileRequestCollection() { }

        public void AddNew(int idFile, string path, FileRequestType type)
        {
            Add(new FileRequest(idFile, path, type));
        }
    }
}
