/*
 * Matches input against a pattern in which '*' spans any run of characters, '?' matches zero or
 * one character, and '[...]' lists characters or ranges for a single position. Case-insensitive
 * matching lowercases both sides. A lone "*", "*suffix" and "*text*" with no other wildcards use
 * string shortcuts; every other pattern goes through recursive backtracking.
 */
using System;
using System.Collections.Generic;

namespace prirolor
{
	class WildCardMatcher : IMatcher
	{
		readonly string pattern;
		readonly bool ignoreCase;

		public WildCardMatcher(string pat, bool ignorecase)
		{
			this.pattern = ignorecase ? pat.ToLower() : pat;
			this.ignoreCase = ignorecase;
		}

		static readonly char[] wildcards = new[] { '*', '?', '[' };

		#region IMatcher メンバ

		public bool IsMatch(string str)
		{
			if (this.ignoreCase)
				str = str.ToLower();

			if (this.pattern == "*")
				return true;

			if (2 <= this.pattern.Length && this.pattern[0] == '*')
			{
				if (this.pattern.IndexOfAny(wildcards, 1) < 0)
					return str.EndsWith(this.pattern.Substring(1));
				// For example "*log*" has no wildcard in "log", so the match becomes
				// str.Contains("log").
				if (3 <= this.pattern.Length && this.pattern[this.pattern.Length - 1] == '*' && this.pattern.IndexOfAny(wildcards, 1, this.pattern.Length - 2) < 0)
					return str.Contains(this.pattern.Substring(1, this.pattern.Length - 2));
			}

			return InnerIsMatch(str, 0, 0);
		}

		bool InnerIsMatch(string str, int patPos, int strPos)
		{
			while (true)
			{
				if (this.pattern.Length <= patPos)
					return str.Length <= strPos;

				switch (this.pattern[patPos])
				{
					case '*':
						// Tries every split point up to and including the end of the input, so '*'
						// can also match an empty run.
						for (int strPos2 = strPos; strPos2 < str.Length + 1; strPos2++)
							if (InnerIsMatch(str, patPos + 1, strPos2))
								return true;
						return false;

					case '?':
						if (InnerIsMatch(str, patPos + 1, strPos + 1))
							return true;

						return InnerIsMatch(str, patPos + 1, strPos);

					case '[':
						if (str.Length <= strPos)
							return false;

						// An unclosed '[' is compared as a literal '['.
						int endPos = this.pattern.IndexOf(']', patPos + 1);
						if (endPos < 0)
						{
							if (str[strPos] != '[')
								return false;

							// pattern items plus one.
							patPos++;
						}
						else
						{
							var blacket = this.pattern.Substring(patPos + 1, endPos - patPos - 1);
							var cs = new List<char>();

							for (int i = 0; i < blacket.Length; )
							{
								// A '-' between two characters adds the inclusive range only when
								// the first is below the last, so "a-c" adds a, b and c. A '-' at
								// either end of the list is literal.
								if (i < blacket.Length - 2 && blacket[i + 1] == '-')
								{
									if (blacket[i] < blacket[i + 2])
										for (char ch = blacket[i]; ; )
										{
											cs.Add(ch);

											if (ch == blacket[i + 2])
												break;
											ch++;
										}

									i += 3;
								}
								else
								{
									cs.Add(blacket[i]);
									i++;
								}
							}

							if (Array.IndexOf(cs.ToArray(), str[strPos]) < 0)
								return false;

							// pattern items plus blacket.
							patPos = endPos + 1;
						}
						break;

					default:
						if (str.Length <= strPos)
							return false;

						if (this.pattern[patPos] != str[strPos])
							return false;

						patPos++;
						break;
				}

				// Cases that break out of the switch have consumed one input character. The '*'
				// and '?' cases return before reaching this point.
				strPos++;
			}
		}

		#endregion
	}
}
