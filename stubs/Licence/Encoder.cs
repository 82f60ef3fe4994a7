// Stand-in for the game's product-key checker Encoder.CheckKey. The maker's key scheme can't be had, so this checker
// REFUSES EVERY KEY, always: it returns false with both hashes 0, whatever the key. Nothing else may accept a key.
// Global namespace, so that it wins over System.Text.Encoder in KeyEntryGUI.cs.
public static class Encoder
{
	public static bool CheckKey(string key, out uint hash0, out uint hash1)
	{
		hash0 = 0;
		hash1 = 0;
		return false;
	}
}
