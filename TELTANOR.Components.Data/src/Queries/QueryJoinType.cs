/*
 * Kinds of join a query join can declare, covering directional joins and their outer forms.
 */
namespace TELTANOR.Components.Data.Queries {

    using System;

    [Flags()]
    public enum QueryJoinType {

        Standard,

        Left,

        Right,

        Full,

        Inner,

        Outer,

        LeftOuter,

        RightOuter,

        FullOuter
    }
}
