/*
 * Comparison operators a query condition can use, including pattern matching and set membership.
 */
namespace TELTANOR.Components.Data.Queries {

    public enum QueryOperator {

        EqualTo,

        NotEqualTo,

        LessThan,

        GreaterThan,

        LessThanOrEqualTo,

        GreaterThanOrEqualTo,

        Like,

        In,

        NotIn
    }
}
