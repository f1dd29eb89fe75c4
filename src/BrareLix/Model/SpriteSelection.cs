/*
 * Marks a string field that names a sprite, with the label an editor shows for it.
 */
using System;

namespace BrareLix.Model
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SpriteSelection : Attribute
    {
        public string labelName;
    }
}
