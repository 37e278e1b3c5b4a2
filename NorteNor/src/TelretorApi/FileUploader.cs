using System;
using System.IO;
using System.Net;

namespace NorteNor.TelretorApi
{
    /// <summary>
    /// Takes the percent of the file sent so far.
    /// </summary>
    public delegate void UploadProgressDelegate(int percent);

    /// <summary>
    /// Streams a file as a request body in chunks and reports how far it got.
    /// </summary>
    public class FileUploader
    {
        private const int ChunkSize = 64 * 1024;

        public event UploadProgressDelegate UploadProgress;

        /// <summary>
        /// A missing or unreadable file, or a failed write, comes back as an ApiResult holding the
        /// exception; nothing is thrown.
        /// </summary>
        public ApiResult SendFile(HttpWebRequest req, string filePath)
        {
            try
            {
                using (var file = File.OpenRead(filePath))
                {
                    req.ContentType = "application/octet-stream";
                    req.ContentLength = file.Length;
                    req.AllowWriteStreamBuffering = false;

                    using (Stream body = req.GetRequestStream())
                    {
                        var buffer = new byte[ChunkSize];
                        long sent = 0;
                        int read;
                        while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            sent += read;

                            UploadProgressDelegate handler = UploadProgress;
                            if (handler != null)
                            {
                                handler((int)(sent * 100 / file.Length));
                            }
                        }
                    }
                }
                return new ApiResult();
            }
            catch (Exception ex)
            {
                return new ApiResult(ex);
            }
        }
    }
}
