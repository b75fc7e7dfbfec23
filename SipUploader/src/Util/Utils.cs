/*
 * Extension helpers that delete a file and swallow every exception. They clear attributes such as
 * read-only first, so the delete can succeed.
 */
using System;
using System.IO;

namespace SipUploader.Util
{
    public static class Utils
    {
        public static void SafeDeleteFile(this string fn, bool isExistsCheck = false)
        {
            if (isExistsCheck && !File.Exists(fn)) return;

            try
            {
                File.SetAttributes(fn, FileAttributes.Normal);
                File.Delete(fn);
            }
            catch (Exception)
            {
            }
        }

        public static void SafeRemoveFile(this FileInfo fi, bool isExistsCheck = false)
        {
            var folder = fi.DirectoryName;
            if (string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            if (isExistsCheck && !fi.Exists) return;

            // Rebuilds the full path from the directory and name. A file with no directory returns
            // earlier.
            SafeDeleteFile(Path.Combine(folder, fi.Name));
        }
    }
}
