using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;


[HasUnitTests]
public class SHA1 : Hasher<SHA1CryptoServiceProvider>
{
  // Just the bytes of '\n'. Split out for re-use below.
  readonly static byte[] Newline = new byte[]{10}; // '\n'

  // Creates an uninitialized git SHA1, adding just the header for the given size. Callers must
  // append that many bytes to the returned SHA1.
  static SHA1 StartGitHash(long size)
  {
    SHA1 sha1 = new SHA1();
    // This is git's blob header. size must equal the exact byte count added after it, or the
    // result will not match git's hash.
    sha1.AddFormat("blob {0}\0", size); // \0 char
    return sha1;
  }

  /// <summary>
  /// Returns the git SHA1 checksum for the given file, without normalising CR/CRLF first.
  /// </summary>
  /// <param name="path">The path of the file to hash.</param>
  /// <returns>The SHA1 calculated by git for a binary file.</returns>
  public static string GitBinaryFileHash(string path)
  {
    // The header uses the length at this moment, so the file must not change before AddFile reads
    // it.
    long size = new FileInfo(path).Length;
    SHA1 sha1 = StartGitHash(size);
    sha1.AddFile(path);
    return sha1.Finalise();
  }

  /// <summary>
  /// Returns the git SHA1 checksum for the given file.
  /// </summary>
  /// <param name="path">The path to the file to hash.</param>
  /// <param name="convertCrLf">By default, CRLF and CR are normalised to LF before hashing.</param>
  /// <returns>The SHA1 calculated by git for a text file.</returns>
  public static string GitTextFileHash(string path, bool convertCrLf = true)
  {
    // If we dont need to handle CRLF conversion, do the highest performance thing.
    if (!convertCrLf)
    {
      return GitBinaryFileHash(path);
    }

    // Attempt to match git behaviour.
    byte[] bytes = File.ReadAllBytes(path);
    // The input length is an upper bound, because bytes are only ever dropped.
    List<byte> normalised = new List<byte>(bytes.Length);
    for (int i = 0; i < bytes.Length; i++)
    {
      // A CR is dropped only when an LF follows it. A lone CR or a trailing CR is kept.
      if ((bytes[i] == 13) && (i + 1 < bytes.Length) && (bytes[i + 1] == 10))
      {
        continue;
      }
      normalised.Add(bytes[i]);
    }
    return GitBytesHash(normalised.ToArray());
  }

  [PublicAPI]
  public static string GitBytesHash(byte[] bytes)
  {
    SHA1 sha1 = StartGitHash(bytes.Length);
    sha1.AddBytes(bytes);
    return sha1.Finalise();
  }

  /// <summary>
  /// Returns the git SHA1 checksum for the given text, as if read from a file.
  /// </summary>
  /// <param name="text">The text to hash.</param>
  /// <returns>The SHA1 calculated by git for a text file containing the given text.</returns>
  static string GitStringNormalisedHash(string text)
  {
    // Split text into lines, without the tailing newlines.
    List<byte[]> lines = new List<byte[]>();

    // Calculate total byte size from the line lengths.
    int size = 0;
    // size counts UTF-8 bytes, not chars, because the header must match the bytes that are hashed.
    int pos = 0;
    while (true)
    {
      int lineEnd = text.IndexOf('\n', pos);
      if (lineEnd < 0)
      {
        break;
      }
      string line = null;
      // lineEnd > pos stops an empty line from reading the previous line's last char.
      if ((lineEnd > pos) && (text[lineEnd - 1] == '\r'))
      {
        line = text.Substring(pos, lineEnd - pos - 1);
      }
      else
      {
        line = text.Substring(pos, lineEnd - pos);
      }
      byte[] bytes = Encoding.UTF8.GetBytes(line);
      lines.Add(bytes);
      // Example: "ab\r\n" gives the line bytes "ab" plus one for '\n', so size 3.
      size += bytes.Length + 1;   // Plus \n
      pos = lineEnd + 1;
    }

    // Add the final line without newline.
    byte[] tail = Encoding.UTF8.GetBytes(text.Substring(pos));
    size += tail.Length;

    // Calculate SHA1, adding header, each line with \n, and final line without \n.
    SHA1 sha1 = StartGitHash(size);
    foreach (byte[] line in lines)
    {
      sha1.AddBytes(line);
      sha1.AddBytes(Newline);
    }
    sha1.AddBytes(tail);
    return sha1.Finalise();
  }

  static void RunUnitTests()
  {
    // All three tests expect one hash, so the byte array, the LF text and the CRLF text must hash
    // as identical content.
    using (var test = new UnitTest<string>(
      "8ab686eafeb1f44702738c8b0f24f2567c36da6d",
      "git hash binary"))
    {
      byte[] bytes = new byte[] { 72, 101, 108, 108, 111, 44, 32, 87, 111, 114, 108, 100, 33, 10 };
      test.SetResult(GitBytesHash(bytes));
    }

    using (var test = new UnitTest<string>(
      "8ab686eafeb1f44702738c8b0f24f2567c36da6d",
      "git hash string LF"))
    {
      test.SetResult(GitStringNormalisedHash("Hello, World!\n"));
    }

    using (var test = new UnitTest<string>(
      "8ab686eafeb1f44702738c8b0f24f2567c36da6d",
      "git hash string CRLF"))
    {
      test.SetResult(GitStringNormalisedHash("Hello, World!\r\n"));
    }
  }
}
