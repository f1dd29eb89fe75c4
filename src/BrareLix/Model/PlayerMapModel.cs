/*
 * Holds the entities placed on the player's map. Add stamps each one with the id the caller
 * supplies before storing it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace BrareLix.Model
{
    [Serializable]
    public class PlayerMapModel
    {
        public List<PlayerEntity> entitiesOnMap = new List<PlayerEntity>();
		
        public void Add(PlayerEntity pPlayerEntity, int pNextID)
        {
            pPlayerEntity.id = pNextID;
            entitiesOnMap.Add(pPlayerEntity);
        }
    }
}
