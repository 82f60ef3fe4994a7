/*
 * Implements the RC4 stream cipher. A 256-entry state is permuted by the key, then each data byte
 * is XORed with the next keystream byte, so applying the same key twice restores the input. The
 * Cipher overloads turn string keys and data into UTF-8 bytes before calling the byte version,
 * while Encrypt and Decrypt run the same algorithm on int arrays. The hex helpers convert results
 * to and from text, and Test logs a round trip.
 */
using System.Text;
using UnityEngine;

public class RC4
{

	public static void Test()
	{
		string pwd = "This is a key";
		string data = "This is a test string";
		
		Debug.Log("Test");
		byte[] enc = RC4.Cipher(pwd, data);
		Debug.Log("Encrypted: " + RC4.GetHexFromBytes(enc));
		
		string dec = System.Text.Encoding.UTF8.GetString(RC4.Cipher(pwd, enc));
		Debug.Log("Decrypted: " + dec);
	}

	public static byte[] Cipher(string skey, string sdata)
	{
		byte[] key = System.Text.Encoding.UTF8.GetBytes(skey);
		byte[] data = System.Text.Encoding.UTF8.GetBytes(sdata);

		return Cipher(key, data);
	}

	public static byte[] Cipher(string skey, byte[] data)
	{
		byte[] key = System.Text.Encoding.UTF8.GetBytes(skey);

		return Cipher(key, data);
	}


	/// <summary>
	/// Builds a fresh state on every call, so each call restarts the keystream. An empty key makes
	/// counter % keyLength throw DivideByZeroException.
	/// </summary>
	public static byte[] Cipher(byte[] key, byte[] data)
	{
		const int N = 256; 
		byte[] st = new byte[N]; 
		int keyLength = key.Length;
		int dataLength = data.Length;
		
		for (int counter = 0; counter < N; counter++)
			st[counter] = (byte)counter;  
		
		int index2 = 0;  
		byte tmp;  
		// Key scheduling: each position swaps with one chosen from the running sum of the state
		// and the key byte, cycling through the key.
		for (int counter = 0; counter < N; counter++)
		{  
			index2 = (index2 + st[counter] + key[counter % keyLength]) % 256;  
			tmp = st[counter]; 
			st[counter] = st[index2]; 
			st[index2] = tmp;  
		}  
		
		byte[] result = new byte[dataLength];
		int x = 0;
		int y = 0;
		
		// Keystream generation: x steps through the state, y accumulates, the two entries swap,
		// and the entry at st[x]+st[y] masks the data byte.
		for (int counter = 0; counter < dataLength; counter++)
		{
			x = (x + 1) % 256;  
			y = (y + st[x]) % 256;  
			tmp = st[x];  
			st[x] = st[y];  
			st[y] = tmp;  
			result[counter] = (byte)(data[counter] ^ st[(st[x]+st[y]) % 256]);
		}
		
		return result;
	}

	public static byte[] Encrypt(byte[] pwd, byte[] data)
	{
		int a, i, j, k, tmp;
		int[] key = new int[256];
		int[] box = new int[256];
		byte[] cipher = new byte[data.Length];

		for (i = 0; i < 256; i++)
		{
			key[i] = pwd[i % pwd.Length];
			box[i] = i;
		}
		for (j = i = 0; i < 256; i++)
		{
			j = (j + box[i] + key[i]) % 256;
			tmp = box[i];
			box[i] = box[j];
			box[j] = tmp;
		}
		
		for (a = j = i = 0; i < data.Length; i++)
		{
			a++;
			a %= 256;
			j += box[a];
			j %= 256;
			tmp = box[a];
			box[a] = box[j];
			box[j] = tmp;
			k = box[((box[a] + box[j]) % 256)];
			cipher[i] = (byte)(data[i] ^ k);
		}
		
		return cipher;
	}
	
	/// <summary>
	/// XOR with the same keystream undoes itself, so decryption is the same call as encryption.
	/// </summary>
	public static byte[] Decrypt(byte[] pwd, byte[] data)
	{
		return Encrypt(pwd, data);
	}


	public static string GetHexFromBytes(byte[] bytes)
	{
		char[] chars = new char[bytes.Length * 2];
		byte b;
		int counter = 0;
		
		for (int i = 0; i < bytes.Length; i++)
		{
			// Adding 0x57 to nibbles 10 to 15 gives 'a' to 'f', and adding 0x30 to 0 to 9 gives
			// the digits; for example, 0xAF becomes "af".
			b = ((byte)(bytes[i] >> 4));
			chars[counter] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
			
			b = ((byte)(bytes[i] & 0xF));
			chars[++counter] = (char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30);
			
			counter++;
		}
		
		return new string(chars);
	}

	public static byte[] GetBytesFromHex(string str)
	{
		// Empty or odd-length input yields an empty array rather than an exception.
		if (str.Length == 0 || (str.Length % 2) != 0) { return new byte[0]; }   

		byte[] bytes = new byte[str.Length / 2];
		char chr;
		int counter = 0;  
		
		for (int i = 0; i < bytes.Length; i++)
		{
			chr = str[counter];
			// Characters above '9' are read as letters: lowercase if above 'Z', uppercase
			// otherwise. For example, "aF" gives 0xA0, then OR 15 gives 0xAF.
			bytes[i] = (byte)((chr > '9' ? (chr > 'Z' ? chr - 'a' + 10 : chr - 'A' + 10) : chr - '0') << 4);
			
			chr = str[++counter];
			bytes[i] |= (byte)(chr > '9' ? (chr > 'Z' ? chr - 'a' + 10 : chr - 'A' + 10) : chr - '0');
			
			counter++;    
		}
		
		return bytes;
	}

}
