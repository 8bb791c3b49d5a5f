/*
 * Declares pattern kinds and a contract for testing string matches.
 */
namespace prirolor
{
    public enum PatternType
    {
        Simple, Regex, WildCard
    }

    public interface IMatcher
    {
        bool IsMatch(string str);
    }
}
