/*
 * Builds behavior trees in code and runs them in two ways: through a BehaviorTreeAgent that
 * EngineLoop ticks, or by calling Tree.Tick directly with a Context. Each test then checks the
 * root's lastStatus or the returned Status, along with values in the context. Both helpers create
 * their nodes through the tree's CreateNode before the nodes are wired under a parent. The first
 * test follows a wait, add and compare sequence tick by tick. The second covers repeater counting,
 * a selector that resumes its running child, a time condition against a field, and reading a fight
 * condition back under another culture.
 */
using System.Globalization;
using System.Xml;
using BrareLix.BehaviorTree;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Tree = BrareLix.BehaviorTree.BehaviorTree;

namespace BrareLix.Tests
{
    public class BehaviorTreeTests
    {
        /// <summary>
        /// Builds a Condition that compares a context field with StrValue. These tests use
        /// ConditionOption 2 for field comparisons, and the time condition below uses 1. They pass
        /// CompareAs 0 with text values ("Defense", Exists) and 1 with the number "4".
        /// </summary>
        static Condition FieldCondition(Tree pTree, string pField, ComparisonOperator pComparison, string pValue, int pCompareAs)
        {
            Condition condition = pTree.CreateNode<Condition>();
            condition.ConditionOption = 2;
            condition.FieldName1 = pField;
            condition.Comparison = pComparison;
            condition.StrValue = pValue;
            condition.CompareAs = pCompareAs;
            return condition;
        }

        /// <summary>
        /// Builds an Action that names UtilityActions by its full type name and holds one
        /// serialized argument string; the tests serialize a float for Wait and a ComparisonData
        /// for SetFieldValue.
        /// </summary>
        static Action UtilityAction(Tree pTree, string pMethod, string pArgument)
        {
            Action action = pTree.CreateNode<Action>();
            action.libraryName = typeof(UtilityActions).FullName;
            action.methodName = pMethod;
            action.arguments.Add(pArgument);
            return action;
        }

        [Fact]
        public void AgentTicksActionNodesThatCallTheLibraryWithTheirStoredArgumentsBeforeTheConditionsReadTheContext()
        {
            Tree tree = ScriptableObject.CreateInstance<Tree>();
            tree.SetRoot(tree.CreateNode<Root>());
            Sequence sequence = tree.CreateNode<Sequence>();
            Inverter notDefending = tree.CreateNode<Inverter>();
            // The Inverter lets the sequence's last step pass only while FIGHT_TYPE is not
            // "Defense", so changing that field later turns a success into a failure.
            notDefending.Child = FieldCondition(tree, "FIGHT_TYPE", ComparisonOperator.Equals, "Defense", 0);
            sequence.Children.Add(UtilityAction(tree, "Wait", SerializeUtil.SerializeObject<float>(1f)));
            // Each run of this action adds 2 to the float field "waves", creating it at 2 on the
            // first run.
            sequence.Children.Add(UtilityAction(tree, "SetFieldValue", SerializeUtil.SerializeObject<ComparisonData>(
                new ComparisonData { FieldName = "waves", isFloat = true, Value = 2, pOperator = "+" })));
            sequence.Children.Add(FieldCondition(tree, "waves", ComparisonOperator.GreaterThan, "4", 1));
            sequence.Children.Add(notDefending);
            tree.rootNode.Child = sequence;
            var asset = ScriptableObject.CreateInstance<BTAsset>();
            asset.behaviorTree = tree;
            BehaviorTreeAgent agent = new GameObject("AI").AddComponent<BehaviorTreeAgent>();
            agent.btAsset = asset;
            // FIGHT_TYPE is set before Init and Run, so the first evaluations of the Inverter see
            // "Attack".
            agent.context.Set("FIGHT_TYPE", "Attack");
            agent.Init();
            agent.Run();

            // On the first tick the one-second Wait has only started, so the root is Running and
            // SetFieldValue has not run yet.
            EngineLoop.Tick(1f); // Wait starts
            Assert.Equal(Status.Running, tree.rootNode.lastStatus);
            Assert.False(agent.context.ContainsKey("waves"));

            // On the second tick the wait has elapsed, waves becomes 2, and the check 2 > 4 fails
            // the whole sequence.
            EngineLoop.Tick(1f); // a second later: waves = 2, not above 4
            Assert.Equal(Status.Failure, tree.rootNode.lastStatus);
            Assert.Equal(2f, agent.context.GetFloat("waves"));

            // Each wait-and-add cycle takes two ticks. Ticks 3–4 bring waves to 4, which is not
            // above 4. Ticks 5–6 bring it to 6, which passes, and the Inverter still sees Attack,
            // so the root succeeds.
            EngineLoop.Tick(1f);
            EngineLoop.Tick(1f);
            EngineLoop.Tick(1f);
            EngineLoop.Tick(1f);
            Assert.Equal(Status.Success, tree.rootNode.lastStatus);
            Assert.Equal(6f, agent.context.GetFloat("waves"));
            // Both actions name the same library type, so the tree holds exactly one library
            // instance, and it received the agent's context and GameObject.
            ActionLibrary library = Assert.Single(tree.ActionLibraries.Values);
            Assert.Same(agent.context, library.context);
            Assert.Same(agent.gameObject, library.agent);

            // One more cycle brings waves to 8, which passes the > 4 check, but the Inverter now
            // sees Defense and fails the sequence.
            agent.context.Set("FIGHT_TYPE", "Defense");
            EngineLoop.Tick(1f);
            EngineLoop.Tick(1f);
            Assert.Equal(Status.Failure, tree.rootNode.lastStatus);
            Assert.Equal(8f, agent.context.GetFloat("waves"));
            Object.Destroy(agent.gameObject);
        }

        [Fact]
        public void RepeaterRunsUntilItsChildCompletedTheRepetitionsAndSelectorResumesTheRunningChild()
        {
            Tree tree = ScriptableObject.CreateInstance<Tree>();
            tree.SetRoot(tree.CreateNode<Root>());
            Selector selector = tree.CreateNode<Selector>();
            // The trace below depends on this flag. Tick 1 fails the condition and the repeater
            // runs. Tick 2 goes back to the running repeater even though target now exists. Tick 3
            // finishes the repeater. Tick 4 starts fresh, and the Exists condition succeeds.
            selector.rememberRunning = true;
            Repeater repeater = tree.CreateNode<Repeater>();
            repeater.repetitions = 2;
            selector.Children.Add(FieldCondition(tree, "target", ComparisonOperator.Exists, "", 0));
            selector.Children.Add(repeater);
            tree.rootNode.Child = selector;
            var context = new Context();

            Assert.Equal(Status.Running, tree.Tick(null, context));
            context.Set("target", "bunker");
            Assert.Equal(Status.Running, tree.Tick(null, context));
            Assert.Equal(Status.Success, tree.Tick(null, context));
            Assert.Equal(Status.Success, tree.Tick(null, context));
            // TotalTicks counts every call to Tree.Tick, including those before target was set.
            Assert.Equal(4, tree.TotalTicks);

            // Nested repeaters count apart: the outer one completes after the inner one ran its three twice.
            Repeater outer = tree.CreateNode<Repeater>();
            outer.repetitions = 2;
            Repeater inner = tree.CreateNode<Repeater>();
            inner.repetitions = 3;
            outer.Child = inner;
            tree.rootNode.Child = outer;
            // The outer repeater returns Running for eight ticks and succeeds on the ninth; any
            // change to how a repeater counts its child's completions moves this count.
            for (int tick = 0; tick < 8; tick++)
                Assert.Equal(Status.Running, tree.Tick(null, context));
            Assert.Equal(Status.Success, tree.Tick(null, context));

            // A time condition against a context field, with no constant, compares the clock with that field.
            Condition afterStart = tree.CreateNode<Condition>();
            // With ConditionOption 1 and an empty StrValue, the clock is compared with fightStart
            // alone; at -1 the clock is already greater, so the first tick succeeds.
            afterStart.ConditionOption = 1;
            afterStart.Comparison = ComparisonOperator.GreaterThanField;
            afterStart.FieldName2 = "fightStart";
            afterStart.StrValue = "";
            context.Set("fightStart", -1f);
            tree.rootNode.Child = afterStart;
            Assert.Equal(Status.Success, tree.Tick(null, context));

            // A fight condition saved under a comma-decimal culture reads back the same number under another.
            BoomizCondition saved = tree.CreateNode<BoomizCondition>(), loaded = tree.CreateNode<BoomizCondition>();
            saved.NumValue = 1.5f;
            XmlElement element = new XmlDocument().CreateElement("Condition");
            // The current culture is saved and restored in finally, so a failing step cannot leave
            // fr-FR, whose decimal separator is a comma, in place for other tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                // Serialize takes the element by ref and writes NumValue while fr-FR is current;
                // Deserialize then reads it under en-US and must still get 1.5.
                saved.Serialize(ref element);
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                loaded.Deserialize(element);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(1.5f, loaded.NumValue);
        }
    }
}
