using System;
using BrareLix.FSM;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    public class FsmTests
    {
        const string Graphs = @"{""serializedGraphs"":[{""GraphID"":""GoToFight"",""Nodes"":[
            {""Id"":""load"",""Value"":{""StateType"":""BrareLix.FSM.SceneLoader"",""Parameters"":[],""RuntimeReferences"":[]},""Edges"":[
                {""Target"":""retry"",""Value"":{""Condition"":{""_type"":0,""_operator"":1,""_value"":{""intValue"":0}}}},
                {""Target"":""fight"",""Value"":{""Condition"":{""_type"":0,""_operator"":4,""_value"":{""intValue"":0}}}}]},
            {""Id"":""retry"",""Value"":{""StateType"":""BrareLix.FSM.WaitForSeconds""},""Edges"":[{""Target"":""load"",""Value"":{""Condition"":{""_type"":0,""_operator"":0,""_value"":{}}}}]},
            {""Id"":""fight"",""Value"":{""StateType"":""BrareLix.FSM.EmptyState""},""Edges"":[{""Target"":"""",""Value"":{""Condition"":{""_type"":3,""_operator"":0,""_value"":{""stringValue"":""x""}}}}]}]}]}";

        [Fact]
        public void GraphFromJsonFollowsTheEdgeWhoseConditionAcceptsTheStateOutput()
        {
            var descriptor = ScriptableObject.CreateInstance<FSMDescriptor>();
            JsonUtility.FromJsonOverwrite(Graphs, descriptor);
            FSMModel graph = descriptor.serializedGraphs[0].GetCurrentGraph();

            FSMNode load = graph.Entry;
            Assert.Equal("load", load.Id);
            Assert.Equal("BrareLix.FSM.SceneLoader", load.Value.StateType);
            Assert.Equal("retry", load.Edges.Find(e => e.Value.IsVerified(-1)).TargetNode.Id);
            Assert.Equal("fight", load.Edges.Find(e => e.Value.IsVerified(2)).TargetNode.Id);
            FSMEgde end = graph.FindNode(n => n.Id == "fight").Edges[0];
            Assert.False(end.Value.IsVerified(0)); // a string condition never accepts an int output
            Assert.Null(end.TargetNode);
            Assert.Same(load, load.FindNodeInChildren(n => n.Id == "load"));
        }

        [Fact]
        public void ContextKeepsEachValueInTheMapOfItsType()
        {
            var context = new FSMContext();
            context.Set("GraphName", "GoToFight");
            context.Set("Delay", 1.5f);
            context.Set("CameraAction", 2);
            context.Set("Verbose", true);

            Assert.Equal("GoToFight", context.GetString("GraphName"));
            Assert.Equal(1.5f, context.GetFloat("Delay"));
            Assert.Equal(2f, context.GetEnum("CameraAction"));
            Assert.Equal(true, context.Get("Verbose"));
            float verbose = 0;
            Assert.False(context.TryGetFloat("Verbose", ref verbose));
            Assert.Throws<MissingMemberException>(() => context.GetFloat("GraphName"));
            context.Unset("Delay");
            Assert.False(context.ContainsKey("Delay"));
        }
    }
}
