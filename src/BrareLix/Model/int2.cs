/*
 * A cell of a map grid (i, j). A struct, so two cells with the same coordinates are equal (path
 * finding keeps them in hash sets).
 */
using System;

namespace BrareLix.Model
{
    [Serializable]
    public struct int2
    {
        public int i;
        public int j;
    }
}
