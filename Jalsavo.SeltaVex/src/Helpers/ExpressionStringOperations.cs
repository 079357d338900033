/*
 * Names the operators a string expression can apply: six ordered comparisons, then three text
 * tests, each paired with its negation.
 */
namespace Jalsavo.SeltaVex.Helpers
{

    public enum ExpressionStringOperations
    {
        LessThan,
        LessThanOrEqual,
        Equals,
        NotEquals,
        GreaterThanOrEqual,
        GreaterThan,
        StartsWith,
        NotStartsWith,
        EndsWith,
        NotEndsWith,
        Contains,
        NotContains
    }
}
