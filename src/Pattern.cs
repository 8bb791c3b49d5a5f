/*
 * Holds a serializable matching rule (pattern text, pattern kind and case option) and turns it
 * into a matcher picked by that kind. Copies are member-wise clones.
 */
using System;

namespace prirolor
{
    [Serializable]
    public class Pattern : ICloneable
    {
        public string PatternString;
        /// <summary>
        /// The parameterless constructor leaves WildCard matching with case ignored.
        /// </summary>
        public PatternType PatternType = PatternType.WildCard;
        public bool IgnoreCase = true;

        public Pattern()
        {
        }

        public Pattern(string patternString, PatternType patternType)
        {
            PatternString = patternString;
            this.PatternType = patternType;
        }

        public Pattern Clone()
        {
            return (Pattern)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public override string ToString()
        {
            return PatternString;
        }

        /// <summary>
        /// Each call builds a new matcher from the current fields, so later edits to this pattern
        /// don't change matchers already created.
        /// </summary>
        public IMatcher CreateMatcher()
        {
            switch (PatternType)
            {
                case PatternType.Simple:
                    return new SimpleMatcher(PatternString, IgnoreCase);

                case PatternType.Regex:
                    return new RegexMatcher(PatternString, IgnoreCase);

                case PatternType.WildCard:
                    return new WildCardMatcher(PatternString, IgnoreCase);
                // Any PatternType value without a case here yields null, so callers must check the
                // result.
                default:
                    return null;
            }
        }
    }
}
