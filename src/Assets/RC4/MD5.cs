/*
 * Wraps the framework MD5. Hash gives the digest as 32 lowercase hex digits, hashing strings as
 * UTF-8. GetHashInt reads the digest's first four bytes as an int in the machine's byte order.
 */
using System;
using System.Text;

public class MD5
{
	public static string Hash(byte[] data)
	{
		using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			byte[] hash = md5.ComputeHash(data);
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}

	public static string Hash(string s)
	{
		return Hash(Encoding.UTF8.GetBytes(s));
	}

	public static int GetHashInt(string s)
	{
		using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
		{
			return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(s)), 0);
		}
	}
}
