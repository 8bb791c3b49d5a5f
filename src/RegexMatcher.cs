/*
 * Adapts a Regex to IMatcher. It is built once with Singleline, so '.' also matches newlines, and
 * with IgnoreCase when requested. IsMatch succeeds on a match anywhere in the input.
 */
using System.Text.RegularExpressions;

namespace prirolor
{
	class RegexMatcher : IMatcher
	{
		readonly Regex pattern;

		public RegexMatcher(string pat, bool ignorecase)
		{
			RegexOptions op = RegexOptions.Singleline;

			if (ignorecase)
				op |= RegexOptions.IgnoreCase;

			this.pattern = new Regex(pat, op);
		}

		#region IMatcher メンバ

		public bool IsMatch(string str)
		{
			return this.pattern.IsMatch(str);
		}

		#endregion
	}
}
