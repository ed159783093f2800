/*
 * The comparison kind carried as the third item of the where tuples that IQueryBuilder takes.
 */
namespace Autodesk.Electrical.Database
{
    public enum CompareOperator
    {
        Equal,
        In,
        NotIn,
        EqualColumn,
        NotEqualColumn
    }
}
