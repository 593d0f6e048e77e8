using System;
using System.Collections.Generic;

namespace AI.FiniteStateMachine
{
    /// <summary>
    /// Represents a single state in a FSM graph map.
    /// E.g., an AI state - think of nodes as states you want the AI to represent.
    /// </summary>
    public class FSMNode
    {
        /// <summary>
        /// Invokes this state in the finite state machine.
        /// </summary>
        public virtual void Invoke()
        {
        
        }

        /// <summary>
        /// Transitions are found by this name, but nothing enforces that it is unique; duplicates
        /// mean several nodes match.
        /// </summary>
        public string StateName;

        /// <summary>
        /// A node graph that represents AI state transitions.
        /// E.g., when our state nodes are defined as Idle, Searching, Attacking we would have
        /// an edge (state transition) set to defined the next state as possible for each node.
        /// </summary>
        public List<FSMNode> StateTransitions = new List<FSMNode>();

        /// <summary>
        /// Compares through object.Equals, so a null operand on either side gives true or false.
        /// </summary>
        public static bool operator ==(FSMNode a, FSMNode b)
        {
            if (Equals(a, b))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Defined as the negation of Equals, so it gives the same result as == inverted and has
        /// the same null behaviour.
        /// </summary>
        public static bool operator !=(FSMNode a, FSMNode b)
        {
            if (Equals(a, b))
                return false;
            else
                return true;
        }
    }

    public delegate void State();  // a single AI state that can be invoked.

    /// <summary>
    /// A node that points directly to a state.
    /// </summary>
    public class DelegateNode : FSMNode
    {
        /// <summary>
        /// A distinct state or AI action that will be executed when this node is invoked.
        /// </summary>
        public State State;

        /// <summary>
        /// Constructs a new delegate node that will invoke the given state.
        /// </summary>
        /// <param name="State">The state to be invoked.</param>
        public DelegateNode(State State)
            : base()
        {
            // A null delegate is accepted here and only fails when Invoke runs.
            this.State = State;
        }

        /// <summary>
        /// Invokes this node's state.
        /// </summary>
        public override void Invoke()
        {
            // Calling the delegate directly throws if State was never set.
            State();
        }
    }

}
