/*
 * Lazily parses the graph descriptions stored as a text asset in the gamedata bundle into a table
 * of graph models keyed by graph ID, and hands them out by name. The first GetGraph call builds
 * the table once; later calls only look up.
 */
using UnityEngine;
using System;
using BrareLix.Controller;
using System.Collections.Generic;

namespace BrareLix.FSM
{
    public static class GraphBundleTMP
    {
        private static Dictionary<string, FSMModel> graphList = new Dictionary<string, FSMModel>();
        private static bool _initialized = false;

        private static void InitGraph()
        {
            if (graphList.Count <= 0)
            {
                TextAsset FSMTxt = GameController.Instance.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "LoadingProcesses");
                FSMDescriptor newFSMDescriptor = ScriptableObject.CreateInstance<FSMDescriptor>();
                JsonUtility.FromJsonOverwrite(FSMTxt.text, newFSMDescriptor);

                graphList.Clear();
                for (int i = 0; i < newFSMDescriptor.serializedGraphs.Count; i++)
                {
                    var val = newFSMDescriptor.serializedGraphs[i];

                    try
                    {
                        FSMModel graph = val.GetCurrentGraph();
                        // A duplicate graph ID is not an error: the later entry replaces the
                        // earlier one.
                        if (graphList.ContainsKey(val.GraphID))
                        {
                            graphList[val.GraphID] = graph;
                        }
                        else
                        {
                            graphList.Add(val.GraphID, graph);
                        }
                    }
                    catch(Exception e)
                    {
                        // A graph that fails to build is logged and left out, so GetGraph returns
                        // null for its ID while the other graphs still load.
                        Debug.LogError(val.GraphID + " threw an exeption. Fix it ( e: " + e.Message + " ).");
                    }
                }
            }
        }
        public static FSMModel GetGraph(string pGraphName)
        {
            if (!_initialized)
            {
                InitGraph();
                // Set only after InitGraph returns, so if loading throws, the next call tries
                // again.
                _initialized = true;
            }

            if (graphList.ContainsKey(pGraphName))
            {
                return graphList[pGraphName];
            }
            return null;
        }
    }
}
