/*
 * Binds Hasher to MD5CryptoServiceProvider; the empty body adds nothing.
 */
using System.Security.Cryptography;

public class MD5 : Hasher<MD5CryptoServiceProvider>
{
}
