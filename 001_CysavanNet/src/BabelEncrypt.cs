/// <summary>
/// Returns a copy of text with each character XORed with seed, keeping the low 16 bits.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
internal sealed class BabelEncrypt
{
	public static string DecryptString(string text, int seed)
	{
		int l = text.Length;
		char[] arr = text.ToCharArray();

		while (--l >= 0)
		{
			arr[l] = (char)((int)arr[l] ^ seed);
		}
		return new string(arr);
	}
}
