// Stand-in for the AvalancheX framework (not available): stream copying,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.9).
using System.IO;

namespace AvalancheX.Components
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies the rest of <paramref name="source"/> into <paramref name="target"/>; a seekable target is put back
        /// where the copy started, so the copied data can be read from it at once (EMailSupport attaches the target).
        /// </summary>
        public static void CopyStream(this Stream source, Stream target)
        {
            long start = target.CanSeek ? target.Position : 0;
            source.CopyTo(target);
            if (target.CanSeek) target.Position = start;
        }
    }
}
