/*
 * Compresses a string to Base64 text and back. Zip encodes UTF-8 bytes, gzips them through CopyTo
 * and Base64-encodes the result. Unzip reverses those steps in the opposite order. Each method
 * uses its own in-memory streams, so no state is shared between calls.
 */
using System;
using System.IO;
using Unity.IO.Compression;
using System.Text;
using UnityEngine;
public class GZIP : MonoBehaviour
{
    // Copy src to dest
    public static void CopyTo(Stream src, Stream dest)
    {
        // Reads in 4096-byte chunks until Read returns 0, which marks the end of the source. Each
        // write uses only cnt bytes, so a short final read does not copy stale buffer bytes.
        byte[] bytes = new byte[4096];
        int cnt;
        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
        {
            dest.Write(bytes, 0, cnt);
        }
    }
    // Compress string and convert to base64 string
    public static string Zip(string str)
    {
        var bytes = Encoding.UTF8.GetBytes(str);
        using (var msi = new MemoryStream(bytes))
        using (var mso = new MemoryStream())
        {
            // The GZipStream must be disposed before mso.ToArray so that it flushes its last block
            // and trailer into mso. Reading the array earlier would give truncated output.
            using (var gs = new GZipStream(mso, CompressionMode.Compress))
            {
                CopyTo(msi, gs);
            }
            var compressed = mso.ToArray();

            var returnString = Convert.ToBase64String(compressed);
            Debug.Log($"Compress string from {str.Length} to {returnString.Length}");
            return returnString;
        }
    }
    // Convert base64 string into string
    public static string Unzip(string compressed)
    {
        // Throws FormatException when the input is not valid Base64.
        var bytes = Convert.FromBase64String(compressed);
        using (var msi = new MemoryStream(bytes))
        using (var mso = new MemoryStream())
        {
            using (var gs = new GZipStream(msi, CompressionMode.Decompress))
            {
                CopyTo(gs, mso);
            }

            return Encoding.UTF8.GetString(mso.ToArray());
        }
    }
}
