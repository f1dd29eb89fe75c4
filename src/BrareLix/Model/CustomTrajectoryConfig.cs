/*
 * Named missile paths drawn in advance (a Resources asset "CustomTrajectoryConfig"), used by the
 * tutorial and the AI player's custom trajectories.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrareLix.Model
{
    public class CustomTrajectoryConfig : ScriptableObject
    {
        public List<Trajectory> Trajectories = new List<Trajectory>();
    }

    [Serializable]
    public class Trajectory
    {
        public string Name;
        public List<Vector2> Points = new List<Vector2>();
    }
}
