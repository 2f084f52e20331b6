/*
 * A statement that also exposes its table expressions and WHERE conditions as collections through
 * get-only properties.
 */
namespace TELTANOR.Components.Data.Queries {

    public interface IQueryBuilder :
        IStatement {

        IExpressionCollection Tables {
            get;
        }

        QueryConditionCollection WhereConditions {
            get;
        }
    }
}
