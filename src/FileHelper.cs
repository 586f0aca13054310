/*
 * Reads a whole file into a string by decoding its bytes as UTF-8. The file is opened read-only
 * with read sharing, so other readers may keep it open, and the loop keeps calling Read because
 * one call may return fewer bytes than asked.
 */
using System.IO;
using System.Text;

namespace ConsoleCensusizer
{
    public static class FileHelper
    {
        public static string ReadFile(string pathToBatchFile)
        {
            using (FileStream fileStream = File.Open(pathToBatchFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] byteArray = new byte[fileStream.Length];
                int maxLength = (int)fileStream.Length;
                int collectedLength = 0;
                while (maxLength > 0)
                {
                    int bytesRead = fileStream.Read(byteArray, collectedLength, maxLength);
                    // A zero return means end of stream. Breaking here stops an endless loop if
                    // the file shrinks while it is being read.
                    if (bytesRead == 0) { break; }
                    collectedLength += bytesRead;
                    maxLength -= bytesRead;
                }

                return System.Text.Encoding.UTF8.GetString(byteArray);
            }
        }

    }
}
