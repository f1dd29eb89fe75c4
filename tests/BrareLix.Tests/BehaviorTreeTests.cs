using BrareLix.BehaviorTree;
using UnityEngine;
using Xunit;
using Tree = BrareLix.BehaviorTree.BehaviorTree;

namespace BrareLix.Tests
{
    public class BehaviorTreeTests
    {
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

        [Fact]
        public void SequenceOfConditionsTicksOverWhatActionsWroteInTheContext()
        {
            Tree tree = ScriptableObject.CreateInstance<Tree>();
            tree.SetRoot(tree.CreateNode<Root>());
            Sequence sequence = tree.CreateNode<Sequence>();
            Inverter notDefending = tree.CreateNode<Inverter>();
            notDefending.Child = FieldCondition(tree, "FIGHT_TYPE", ComparisonOperator.Equals, "Defense", 0);
            sequence.Children.Add(FieldCondition(tree, "waves", ComparisonOperator.GreaterThan, "4", 1));
            sequence.Children.Add(notDefending);
            tree.rootNode.Child = sequence;

            var context = new Context();
            var actions = new UtilityActions { context = context };
            context.Set("FIGHT_TYPE", "Attack");
            actions.SetFieldValue(new ComparisonData { FieldName = "waves", isFloat = true, Value = 3, pOperator = "+" });
            Assert.Equal(Status.Failure, tree.Tick(null, context));

            actions.SetFieldValue(new ComparisonData { FieldName = "waves", isFloat = true, Value = 2, pOperator = "+" });
            Assert.Equal(Status.Success, tree.Tick(null, context));
            Assert.Equal(5f, context.GetFloat("waves"));

            context.Set("FIGHT_TYPE", "Defense");
            Assert.Equal(Status.Failure, tree.Tick(null, context));
            Assert.Equal(Status.Failure, sequence.lastStatus);
        }

        [Fact]
        public void RepeaterRunsUntilItsChildCompletedTheRepetitionsAndSelectorResumesTheRunningChild()
        {
            Tree tree = ScriptableObject.CreateInstance<Tree>();
            tree.SetRoot(tree.CreateNode<Root>());
            Selector selector = tree.CreateNode<Selector>();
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
            Assert.Equal(4, tree.TotalTicks);
        }
    }
}
