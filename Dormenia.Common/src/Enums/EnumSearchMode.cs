/*
 * Query matching modes; FuzzyQuery is 0, so it is the default value.
 */
namespace Dormenia.Common.Enums
{
    public enum EnumSearchMode
    {
        FuzzyQuery = 0,
        ExactQuery = 1
    }
}
