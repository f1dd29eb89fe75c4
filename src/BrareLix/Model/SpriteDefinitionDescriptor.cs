/*
 * A serializable list of sprite definitions; the constructor starts it empty, so it is never null
 * after construction.
 */
using System;
using System.Collections.Generic;

namespace BrareLix.Model
{
    [Serializable]
    public class SpriteDefinitionDescriptor
    {
        public List<SpriteDefinition> allSprite;   
        public SpriteDefinitionDescriptor()
        {
            allSprite = new List<SpriteDefinition>();
        }
    }

}
