using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// Feeds bytes, text and files to a hash algorithm and gives the digest as lower-case hex.
public class Hasher<TAlgorithm> where TAlgorithm : HashAlgorithm, new()
{
	private readonly TAlgorithm Algorithm = new TAlgorithm();

	public void AddBytes(byte[] bytes)
	{
		Algorithm.TransformBlock(bytes, 0, bytes.Length, null, 0);
	}

	public void AddFormat(string format, params object[] args)
	{
		AddBytes(Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, format, args)));
	}

	public void AddFile(string path)
	{
		AddBytes(File.ReadAllBytes(path));
	}

	public string Finalise()
	{
		Algorithm.TransformFinalBlock(new byte[0], 0, 0);
		StringBuilder hex = new StringBuilder();
		foreach (byte b in Algorithm.Hash)
		{
			hex.Append(b.ToString("x2"));
		}
		return hex.ToString();
	}

	public static string HashString(string text)
	{
		Hasher<TAlgorithm> hasher = new Hasher<TAlgorithm>();
		hasher.AddBytes(Encoding.UTF8.GetBytes(text));
		return hasher.Finalise();
	}
}
