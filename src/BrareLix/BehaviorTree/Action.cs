/*
 * The tree's leaf that acts: it names an ActionLibrary class and one of its [Action] methods, and
 * holds that method's arguments as the text SerializeUtil writes. Tick calls the method on the
 * tree's instance of the library, made the first time and given the agent's Context and GameObject,
 * with the arguments read back, and returns the method's status.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BrareLix.BehaviorTree
{
    [Serializable]
    public class Action : Node
    {
        /// <summary>
        /// Full name of the ActionLibrary class, e.g. "BrareLix.BehaviorTree.UtilityActions"; also
        /// the key of its instance in the tree's ActionLibraries.
        /// </summary>
        public string libraryName;
        public string methodName;
        /// <summary>
        /// One SerializeUtil text per parameter of the method, in order.
        /// </summary>
        public List<string> arguments = new List<string>();

        public override Status Tick(GameObject agent, Context context)
        {
            ActionLibrary library;
            if (!behaviorTree.ActionLibraries.TryGetValue(libraryName, out library))
            {
                library = (ActionLibrary)Activator.CreateInstance(Type.GetType(libraryName));
                library.context = context;
                library.agent = agent;
                behaviorTree.ActionLibraries.Add(libraryName, library);
            }

            MethodInfo method = library.GetType().GetMethod(methodName);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = typeof(SerializeUtil).GetMethod("DeserializeObject").MakeGenericMethod(parameters[i].ParameterType).Invoke(null, new object[] { arguments[i] });
            }
            return (Status)(ActionLibrary.Status)method.Invoke(library, values);
        }
    }
}
