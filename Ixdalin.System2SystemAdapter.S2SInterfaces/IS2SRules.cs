/*
 * Lists the comparison kinds a rule event can use; Error is the zero default.
 */
namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public enum RelationalOperator
    {
        Error = 0,
        None,
        NotEqual,
        Equal,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Trigger,
        Undefined
    }
}
