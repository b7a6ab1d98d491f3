// Stand-in for the AvalancheX framework (not available): reading files named by a URI (http, https, file),
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.10).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace AvalancheX.Library.Common
{
    public static class WebFile
    {
        internal static readonly HttpClient Http = new HttpClient();

        /// <summary>True for http, https and file URIs.</summary>
        public static bool IsUriSchemeSupported(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile);
        }

        /// <summary>Saves the resource into the local file <paramref name="fileName"/> (overwritten).</summary>
        public static void DownloadFile(Uri uri, string fileName)
        {
            File.WriteAllBytes(fileName, ReadAllBytes(uri));
        }

        /// <summary>The resource's bytes. An HTTP failure throws a WebException.</summary>
        public static byte[] ReadAllBytes(Uri uri)
        {
            CheckScheme(uri);
            if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            using (HttpResponseMessage response = Send(HttpMethod.Get, uri, HttpCompletionOption.ResponseContentRead))
            {
                return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }
        }

        internal static void CheckScheme(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (!IsUriSchemeSupported(uri)) throw new NotSupportedException($"The URI scheme of '{uri}' is not supported.");
        }

        /// <summary>Sends the request; a failed request or a non-success status throws a WebException.</summary>
        internal static HttpResponseMessage Send(HttpMethod method, Uri uri, HttpCompletionOption completion)
        {
            HttpResponseMessage response;
            try
            {
                response = Http.SendAsync(new HttpRequestMessage(method, uri), completion).GetAwaiter().GetResult();
            }
            catch (HttpRequestException ex)
            {
                throw new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
            }
            if (!response.IsSuccessStatusCode)
            {
                string message = $"{(int)response.StatusCode} {response.ReasonPhrase}: {uri}";
                response.Dispose();
                throw new WebException(message, null, WebExceptionStatus.ProtocolError, null);
            }
            return response;
        }
    }

    /// <summary>Name, content type and length of the resource a URI names, read from the server's answer or the file system.</summary>
    public class WebFileInfo
    {
        public WebFileInfo(Uri uri)
        {
            WebFile.CheckScheme(uri);
            if (uri.IsFile)
            {
                var file = new FileInfo(uri.LocalPath);
                Name = file.Name;
                ContentType = ContentTypeOf(file.Name);
                Length = file.Length;
                return;
            }

            // A GET that reads only the headers: some servers refuse HEAD.
            using (HttpResponseMessage response = WebFile.Send(HttpMethod.Get, uri, HttpCompletionOption.ResponseHeadersRead))
            {
                HttpContentHeaders headers = response.Content.Headers;
                string dispositionName = headers.ContentDisposition?.FileNameStar ?? headers.ContentDisposition?.FileName;
                Name = !string.IsNullOrEmpty(dispositionName)
                    ? dispositionName.Trim('"')
                    : Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
                ContentType = headers.ContentType?.MediaType ?? ContentTypeOf(Name);
                Length = headers.ContentLength ?? response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult().LongLength;
            }
        }

        public string Name { get; }
        public string ContentType { get; }
        public long Length { get; }

        /// <summary>The media type for a file name's extension; null when the extension is not known.</summary>
        private static string ContentTypeOf(string fileName)
        {
            switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
            {
                case ".txt": return "text/plain";
                case ".htm":
                case ".html": return "text/html";
                case ".csv": return "text/csv";
                case ".xml": return "application/xml";
                case ".json": return "application/json";
                case ".pdf": return "application/pdf";
                case ".zip": return "application/zip";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls": return "application/vnd.ms-excel";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                default: return null;
            }
        }
    }
}
