/*
 * Matches when the pattern occurs anywhere in the input. For case-insensitive matching, both the
 * pattern and the input are lowercased with the current culture before Contains.
 */
using System;

namespace prirolor
{
	class SimpleMatcher : IMatcher
	{
		readonly string pattern;
		readonly bool ignoreCase;

		public SimpleMatcher(string pat, bool ignorecase)
		{
			this.pattern = ignorecase ? pat.ToLower() : pat;
			this.ignoreCase = ignorecase;
		}

		#region IMatcher メンバ

		public bool IsMatch(string str)
		{
			if (this.ignoreCase)
				str = str.ToLower();

			return str.Contains(this.pattern);
		}

		#endregion
	}
}
