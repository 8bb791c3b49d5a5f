/*
 * Checks the Pattern matchers and Item.IsMatchPatterns. Wildcards ignore case by default, match at
 * the end for *x, match anywhere for *x*, and support ? and [a-c]. An unclosed [ is treated as a
 * literal character. Setting IgnoreCase to false makes matching case-sensitive. Simple patterns
 * match a part of the path, and Regex patterns are searched within it. An item accepts a path only
 * under its TargetDir and only if it passes the include patterns and not the exclude patterns.
 */
using System.IO;
using prirolor;
using Xunit;

namespace bk.Tests
{
	public class MatcherTests
	{
		[Theory]
		[InlineData("*.txt", "/a/B.TXT", true)]          // *x: 末尾一致
		[InlineData("*.txt", "/a/b.txt.bak", false)]
		[InlineData("*cache*", "/a/Cache/b", true)]      // *x*: 部分一致
		[InlineData("*cache*", "/a/b", false)]
		[InlineData("/a/?.log", "/a/b.log", true)]       // ?
		[InlineData("/a/?.log", "/a/bc.log", false)]
		[InlineData("*/[a-c]x", "/d/bx", true)]          // [a-c]
		[InlineData("*/[a-c]x", "/d/dx", false)]
		[InlineData("*[1", "/d/b[1", true)]              // 閉じない [ は文字そのもの
		[InlineData("*[1", "/d/b1", false)]
		public void WildCard(string pattern, string path, bool expected)
		{
			// Example: "*.txt" against "/a/B.TXT" is true because case is ignored, while
			// "/a/b.txt.bak" is false because the path must end with ".txt".
			Assert.Equal(expected, new Pattern(pattern, PatternType.WildCard).CreateMatcher().IsMatch(path));
		}

		[Fact]
		public void WildCardRespectsCaseWhenAsked()
		{
			var pattern = new Pattern("*.TXT", PatternType.WildCard) { IgnoreCase = false };
			Assert.False(pattern.CreateMatcher().IsMatch("/a/b.txt"));
			Assert.True(pattern.CreateMatcher().IsMatch("/a/b.TXT"));
		}

		[Fact]
		public void SimpleAndRegex()
		{
			// "/recycler" matches within "/d/RECYCLER/x" when case is ignored, and does not match
			// once IgnoreCase is false.
			Assert.True(new Pattern("/recycler", PatternType.Simple).CreateMatcher().IsMatch("/d/RECYCLER/x"));
			Assert.False(new Pattern("/recycler", PatternType.Simple) { IgnoreCase = false }.CreateMatcher().IsMatch("/d/RECYCLER/x"));
			Assert.True(new Pattern(@"\.log$", PatternType.Regex).CreateMatcher().IsMatch("/d/a.LOG"));
			Assert.False(new Pattern(@"\.log$", PatternType.Regex).CreateMatcher().IsMatch("/d/a.log.1"));
		}

		[Fact]
		public void ItemIncludesThenExcludesUnderItsTargetOnly()
		{
			string target = Path.Combine(Path.GetTempPath(), "Target");
			var item = Item.CreateDefault();
			item.TargetDir = target;

			Assert.True(item.IsMatchPatterns(Path.Combine(target, "a.txt")));
			Assert.False(item.IsMatchPatterns(Path.Combine(target, "a.tmp")));
			// A path outside TargetDir is rejected even though "a.txt" would pass the patterns.
			Assert.False(item.IsMatchPatterns(Path.Combine(Path.GetTempPath(), "Other", "a.txt")));

			// Replacing the first include pattern with "*.doc" makes ".txt" files no longer
			// included.
			item.IncludePatterns[0] = new Pattern("*.doc", PatternType.WildCard);
			Assert.False(item.IsMatchPatterns(Path.Combine(target, "a.txt")));
			Assert.True(item.IsMatchPatterns(Path.Combine(target, "a.doc")));
		}
	}
}
