using System.IO;

namespace CI.Build
{
    public static class StreamExtension
    {
        const int BUFFER_LENGTH = 4096;

        /// <summary>
        /// Copies the rest of source into destination.
        /// </summary>
        public static void Copy(this Stream source, Stream destination)
        {
            byte[] buffer = new byte[BUFFER_LENGTH];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                destination.Write(buffer, 0, read);
        }

        /// <summary>
        /// Writes the rest of the stream to a file, creating its folder and replacing the file.
        /// </summary>
        public static void Save(this Stream stream, string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                Copy(stream, file);
        }
    }
}
