/*
 * Checks the transition calls of a four-state machine, including stepping back through history.
 * The state nodes share the invoked list. Current calls Update and reads the last name added to
 * that list. A move counts only when the two states are linked. With UseStack off, only one step
 * back is kept. MaxStackSize limits the history to its newest entries.
 */
using System.Collections.Generic;
using AI.FiniteStateMachine;
using Xunit;

namespace Tests
{
    public class FiniteStateMachineTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty in every test.
        /// </summary>
        List<string> invoked = new List<string>();

        /// <summary>
        /// States A to D, each noting its name when invoked; A is the first, so the current one.
        /// </summary>
        FSMStructure<object> Machine()
        {
            FSMStructure<object> machine = new FSMStructure<object>();
            foreach (string name in new[] { "A", "B", "C", "D" })
            {
                machine.AddState(new DelegateNode(delegate { invoked.Add(name); }), name);
            }
            return machine;
        }

        /// <summary>
        /// The name of the current state, as Update invokes it.
        /// </summary>
        string Current(FSMStructure<object> machine)
        {
            // This works because Update runs exactly the current state's node, and that node
            // appends its name last.
            machine.Update();
            return invoked[invoked.Count - 1];
        }

        [Fact]
        public void TransitionsFollowTheLinksAndStepBack()
        {
            // Both modes run the same steps. Only the final step back gives a different state.
            foreach (bool useStack in new[] { true, false })
            {
                FSMStructure<object> machine = Machine();
                machine.UseStack = useStack;
                machine.AddTransition("A", "B");
                machine.AddTransition("B", "C");
                // B links to C first and then to D. Increment from B is expected to land on C, the
                // first of the two.
                machine.AddTransition("B", "D");
                Assert.Equal("A", Current(machine));

                // A has no link to C, so this call does nothing.
                machine.TransitionTo("C");
                Assert.Equal("A", Current(machine));
                machine.TransitionTo("B");
                Assert.Equal("B", Current(machine));
                // D is the only choice offered, and B links to it, so the random pick is certain.
                machine.TransitionRandom(new[] { "D" });
                Assert.Equal("D", Current(machine));
                // The decrement returns to B, and the increment then moves to B's first link.
                machine.TransitionDecrement();
                machine.TransitionIncrement();
                Assert.Equal("C", Current(machine));
                // C has no transitions, so neither call moves it.
                machine.TransitionIncrement();
                machine.TransitionToLast();
                Assert.Equal("C", Current(machine));

                machine.TransitionDecrement();
                Assert.Equal("B", Current(machine));
                machine.TransitionDecrement();
                // The stack goes back to the start; without it only one step is kept.
                Assert.Equal(useStack ? "A" : "B", Current(machine));
            }
        }

        [Fact]
        public void TheStackKeepsOnlyTheNewestStates()
        {
            FSMStructure<object> machine = Machine();
            machine.UseStack = true;
            // With a cap of 2, only the two newest earlier states are kept. After A, B, C and D,
            // the history holds B and C, and A is dropped.
            machine.MaxStackSize = 2;
            machine.LinkAllTransitions();
            foreach (string name in new[] { "B", "C", "D" })
            {
                machine.TransitionTo(name);
            }

            machine.TransitionDecrement();
            Assert.Equal("C", Current(machine));
            machine.TransitionDecrement();
            Assert.Equal("B", Current(machine));
            // The history is empty now, so this step leaves the machine at B.
            machine.TransitionDecrement();
            Assert.Equal("B", Current(machine));
        }

        [Fact]
        public void AnUnlinkedOrUnknownStateIsNotReached()
        {
            FSMStructure<object> machine = Machine();
            // Every pair is linked except A to B, which is removed next.
            machine.LinkAllTransitions();
            machine.UnlinkTransition("A", "B");

            machine.TransitionTo("B");
            // There is no state named E. The machine stays at A and no exception is expected.
            machine.TransitionTo("E");
            Assert.Equal("A", Current(machine));
            // A still links to D, and D links to B, so going the long way round reaches B.
            machine.TransitionTo("D");
            machine.TransitionTo("B");
            Assert.Equal("B", Current(machine));

            // These compare a null FSMNode through its static type, so FSMNode's equality
            // operators must treat two nulls as equal.
            FSMNode none = null;
            Assert.True(none == null);
            Assert.False(none != null);
        }
    }
}
