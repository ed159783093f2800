/*
 * How where conditions combine; And is zero and the default in BuildQueryWhereExpression.
 */
namespace Autodesk.Electrical.Database
{
    public enum WhereUnionOp
    {
        And,
        Or
    }
}
