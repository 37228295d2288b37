using System;
using UnityEngine;

/// <summary>
/// This file contains methods for decrypting hidden string data.  This
/// can be used for hiding data in memory or Prefs.  The original string can get scrambled so
/// that it's much harder to read debugging the memory when the game is running, and can also
/// be scrambled in terms of what it looks like on disk from the Player Prefs.
/// Note that this is no encryption against hacking - in theory it could
/// be decrypted.  Just on balance it's safer to use this.
/// </summary>
public static class TreasureTrove
{
	// This Map can be any array of any length.  We just use it to alter the data with.
	// Try to use values and an array length (large) that don't have a coincidental pattern
	// that some hacker could find when trying to decrypte an output.
	private static byte[] TreasureMap = new byte[]
	{
		0 // TREASURE_MAP_PLACEHOLDER: supply the real map bytes here
	};

	/// <summary>
	/// Attmpts to unencrypt the data passed in.  If it is unable to decrypt the data
	/// then it returns false and does not assign a value to "treasure".
	/// </summary>
	/// <returns>
	/// True as long as the cave provided valid treasure.  False if the treasure was faked or corrupt.
	/// </returns>
	/// <param name="hiddenTreasure">
	/// The string that has been hidden to make it harder to hack.
	/// </param>
	/// <param name="treasure">
	/// The unhidden version of the given string, if it was able to be unencrypted, else String.Empty.
	/// </param>
	public static bool TryDigUpTreasure(string hiddenTreasure, out string treasure)
	{
		treasure = string.Empty;
		
		if(string.IsNullOrEmpty(hiddenTreasure))
		{
            Debug.LogError("Cannot decrypt a string that is empty or null");
            return false;
		}
        
		try
		{
			// Re-pad our string with the "=" signs.  It should always have
			// had two appended.  They are purposefully removed here, to make it harder
			// for people who crack Base64 to use it against this scheme.
			string Padding = hiddenTreasure.Substring(0, 2) + "==";
			// The first two characters are a separate Base64 group. Padded with "==", they decode
			// to one byte, which is used as the XOR mask for every character.
			byte mask = Convert.FromBase64String(Padding)[0];
			
			string hiddenBinary = "";
			// The rest must be valid Base64 on its own. Otherwise the FormatException lands in the
			// catch and the call returns false.
			byte[] data = Convert.FromBase64String(hiddenTreasure.Substring(2, hiddenTreasure.Length - 2));
			// This represents the combination of numbers we added random numbers in
			// round robbin.
			int[] randomNumbers = new int[]{0, 1,2,3};
			for (int i = 0; i < data.Length; i++)
			{
				int removeMe = (randomNumbers[i % randomNumbers.Length]);				
				// Each data byte holds one 4-bit value as 4*value + offset, where the offset
				// cycles 0,1,2,3 by position. E.g. at position 5 the offset is 1, so 41 gives
				// (41-1)/4 = 10, "1010". Integer division drops any other low bits.
				int number = (data[i] - removeMe) / 4;
				// A value above 15 needs more than four digits. The pad length then goes negative,
				// which throws into the catch.
				string binary = ByteToBinaryString(Convert.ToByte(number), 4);
				// Two data bytes make one output character. A trailing odd group of four bits is
				// dropped by the /8 loop below.
				hiddenBinary += binary;
			}
			
			// Now we have the binary string of the original character values scrambled, but
			// still present.  You can spot some characters if you take a binary string in, and then
			// scramble it/unscramble it, so we need to now turn it into a string, and scramble
			// it in the USASCII mapping scheme 
			for (int i = 0; i < hiddenBinary.Length / 8; i++)
			{
				// Unscramble it from it's string position
				byte theValue = BinaryStringToByte(hiddenBinary.Substring(i * 8, 8));
				// Unscramble it in the USASCII space
				byte imitateMe = TreasureMap[(i * i + 5) % TreasureMap.Length];
				// The byte is XORed with the mask and then with a map byte chosen by (i*i+5) mod
				// the map length. E.g. i=3 uses index 14 mod length. The two XORs may be applied
				// in either order.
				byte tmp = (byte)(theValue ^ mask);
				tmp = (byte)(tmp ^ imitateMe);

				
				// Finally, turn it back into a character
				char c = Convert.ToChar(tmp);
				
				// And add a new character to our unencrypted string space.
				treasure += c;
			}
			
			// Return that we were able to succesfully unencrypt our key.
			return true;
		}
		catch (Exception e)
		{
			// The data provided was invalid, so just return
			// the empty string for the outputted key/string.
			Debug.LogError("{0}\n{1}", e.Message, e.StackTrace);
			return false;
		}
				
	}
		
	/// <summary>
	/// Converts a byte to a binary string.  There is no mathode that does this built into
	/// the framework it seems.
	/// </summary>
	/// <returns>
	/// A string representing the binary version of the value in the byte.
	/// </returns>
	/// <param name='value'>
	/// The byte to look at.
	/// </param>
	private static string ByteToBinaryString(byte value, int length)
	{
		// Digits are collected least significant first. Zero yields an empty string, which the
		// padding turns into all zeros.
		string mask = "";
		
		while (value > 0)
		{
			mask += (value % 2);
			value /= 2;
		}
		
		// Reverse so the MSB ends up at the front and not the back.
		string temp = "";
		foreach (char c in mask)
		{
			temp = new string(c, 1) + temp;
		}
		
		mask = temp;
		// Pad it up to the requested bit length.
		mask = new string('0', length - mask.Length) + mask;
		
		// 1 and 0's will be stored in it.
		return mask;
	}
	
	/// <summary>
	/// Converts a binary string into a byte.  There is no method built into the framework
	/// that will do this.
	/// </summary>
	/// <returns>
	/// The string representing the binary version of a value.
	/// </returns>
	/// <param name='Binary'>
	/// The binary string to look at (has to be an 8 bit value). 
	/// </param>
	private static byte BinaryStringToByte(string Binary)
	{
		// Throws on characters other than 0 and 1. Inside the try above, that makes the call
		// return false.
		return Convert.ToByte(Binary, 2);
	}
		
}
