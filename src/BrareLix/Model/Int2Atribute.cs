/*
 * Marks an int2 field with the label an editor shows for it.
 */
using System;

namespace BrareLix.Model
{
    [AttributeUsage(AttributeTargets.Field)]
    public class Int2Atribute : Attribute
    {
        public string label;

        public Int2Atribute(string pLabel)
        {
            label = pLabel;
        }
    }
}
