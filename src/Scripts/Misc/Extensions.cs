/*
 * Gives strings a ToWords split at capitals, and gives lists an in-place Fisher–Yates Shuffle
 * driven by Unity's random generator.
 */
using System.Collections.Generic;
using System.Text;

public static class Extensions
{
	// "BritishRegulars" -> "British Regulars"
	public static string ToWords(this string text)
	{
		StringBuilder words = new StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			// A space goes only before a capital that follows a non-capital, so a run of capitals
			// such as "AIPlayer" stays whole.
			if (i > 0 && char.IsUpper(text[i]) && !char.IsUpper(text[i - 1]) && text[i - 1] != ' ')
			{
				words.Append(' ');
			}
			words.Append(text[i]);
		}
		return words.ToString();
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T value = list[i];
			list[i] = list[j];
			list[j] = value;
		}
	}
}
