using System;
using System.Collections.Generic;
using System.Linq;

namespace AI.FiniteStateMachine
{
    /// <summary>
    /// NPC entity AI implementation using a Finite State Map.
    /// The finite state map is composed of FSMNodes which implement the delegate State.
    /// </summary>
    /// <typeparam name="type">The generic type is a place holder for the derived entity type.</typeparam>
    public class FSMStructure<type>
    {
        /// <summary>
        /// Updates the FSM progression, invoking the current State node.
        /// </summary>
        public void Update()
        {
            // Throws if no state has been set yet, because currentState stays null until
            // BuildFSMStructure or the first AddState call.
            currentState.Invoke();
        }

        /// <summary>
        /// Sets up the finite state machine with a given template(list of nodes).
        /// </summary>
        /// <param name="FSMNodes">The finite state machine nodes list.</param>
        public void BuildFSMStructure(List<FSMNode> FSMNodes)
        {
            // The given list is stored as is rather than copied, so later changes to it from
            // outside change this machine's states.
            States = FSMNodes;  // set the provided FSM nodes
            // An empty list throws here, because index 0 is read without a count check.
            currentState = FSMNodes[0];  // set the current state to the first state
        }

        /// <summary>
        /// Adds a state(node) to the current FSM.
        /// If this is the first node added it is also set as the current state.
        /// </summary>
        /// <param name="State">The state - node to add</param>
        /// <param name="StateName">The named id for the state</param>
        public void AddState(FSMNode State, string StateName)
        {
            bool stateExists = false;
            foreach (FSMNode node in States) // check if the node is already existing
                if (node == State)
                {
                    stateExists = true;
                    break;
                }

            if (!stateExists)
            {
                // The name is set only on a newly added node, so adding the same node again keeps
                // its first name.
                State.StateName = StateName;
                States.Add(State);
            }

            // This resets the current state only when the list holds exactly one node, so later
            // adds never move the current state.
            if (States.Count == 1)  // this is what will process first
                currentState = States[0];
        }

        /// <summary>
        /// Adds a transition directional link between the givin state and transition node.
        /// </summary>
        /// <param name="State">The state node to link too.</param>
        /// <param name="transition">The transition node to link from the state.</param>
        public void AddTransition(FSMNode State, FSMNode transition)
        {
            // Every entry equal to State gets the link, and nothing checks for a duplicate, so
            // calling this twice adds the same edge twice.
            foreach (FSMNode node in States)   // find the state specified
                if (node == State)
                    node.StateTransitions.Add(transition);  // add the transition
        }

        /// <summary>
        /// Adds a transition link from one state to another using the FSMNodes unique names.
        /// </summary>
        /// <param name="State">The name of the state to link to.</param>
        /// <param name="transition">The name of the transition to link from.</param>
        public void AddTransition(string State, FSMNode transition)
        {
            // The transition node is linked even if it is not in States, and no name uniqueness is
            // enforced, so every node with a matching name gets the link.
            foreach (FSMNode node in States)   // find the state specified
                if (node.StateName == State)
                    node.StateTransitions.Add(transition);  // add the transition
        }

        /// <summary>
        /// Adds a transition from one node to another, using the FSMNodes unique names.
        /// </summary>
        /// <param name="State">The state to link too</param>
        /// <param name="transition">The transition to link from.</param>
        public void AddTransition(string State, string transition)
        {
            // Links every name match to every name match, so with duplicate names a single call
            // can add several edges.
            foreach (FSMNode node in States)   // find the state specified
                if (node.StateName == State)
                    foreach ( FSMNode transitionNode in States) // find the last node specified
                        if(transitionNode.StateName == transition)
                            node.StateTransitions.Add(transitionNode);  // add the transition
        }

        /// <summary>
        /// Adds a transition between all the states currently in this finite state machine.
        /// </summary>
        public void LinkAllTransitions()
        {
            // for every node in the graph
            foreach (FSMNode State in States)
                // link the node's state transition to every node in the finite state machine
                foreach (FSMNode Node in States)
                    State.StateTransitions.Add(Node);
        }

        /// <summary>
        /// Removes the transition between one node to another using the FSMNodes unique names.
        /// </summary>
        /// <param name="State">The name of the state the transition is attached to.</param>
        /// <param name="transition">The name of the transistion.</param>
        public void UnlinkTransition(string State, string transition)
        {
            // List.Remove drops only the first matching entry, so an edge added twice by
            // LinkAllTransitions survives one unlink.
            foreach (FSMNode node in States)   // find the state specified
                if (node.StateName == State)
                    foreach (FSMNode transitionNode in States) // find the last node specified
                        if (transitionNode.StateName == transition)
                            node.StateTransitions.Remove(transitionNode);  // remove the transition
        }

        /// <summary>
        /// Transitions to the state using the FSMNode named. 
        /// Note: this state MUST be a child node of the current state.
        /// 
        /// The previous state is pushed to the stack, or stored in a member variable
        /// when the stack is not used; either way it is reachable through TransitionDecrement().
        /// </summary>
        /// <param name="StateName">The FSMNode name to transition TO.</param>
        public void TransitionTo(string StateName)
        {
            // If no transition carries the name, the machine stays in its current state and
            // nothing is pushed.
            int size = 0;
            // find the transiton node in the giver state
            for (int i = 0; i < currentState.StateTransitions.Count; i++)
                // match this node's name
                if (currentState.StateTransitions[i].StateName == StateName)
                {
                    // if we are skipping transitions we MUST push this state to the stack
                    size = currentState.StateTransitions.Count;
                    // Only the first matching name is used, because setting i to the count ends
                    // the loop.
                    StackPushTransition(currentState.StateTransitions[i]);
                    i = size;
                }
        }

        /// <summary>
        /// Transitions the FSMStructure to the next node.
        /// </summary>
        public void TransitionIncrement()
        {
            // On a state with no transitions this passes null, and StackPushTransition does nothing.
            StackPushTransition(currentState.StateTransitions.FirstOrDefault());
        }

        /// <summary>
        /// Pops the previous state off the stack and transitions to it.
        /// </summary>
        public void TransitionDecrement()
        {
            // if we are using the stack - pop it off
            if (useStack)
            {
                // if there are none, don't pop
                if (previousStates.Count > 0)
                    currentState = previousStates.Pop();
            }
            else if (previousState != null)
                currentState = previousState;
        }

        /// <summary>
        /// Transitions from the current state to the last transition node in the list.
        /// </summary>
        public void TransitionToLast()
        {
            // On a state with no transitions this passes null, and StackPushTransition does nothing.
            StackPushTransition(currentState.StateTransitions.LastOrDefault());
        }

        /// <summary>
        /// Pushes the current state to the stack 
        /// and updates this entity's state to the given one.
        /// Note the transition will store the previous state if useStack is false.
        /// </summary>
        /// <param name="newState">The state to transition to.</param>
        private void StackPushTransition(FSMNode newState)
        {
            // we must have some transition nodes
            if (currentState.StateTransitions.Count > 0)
            {
                // store the state to the stack - up to the max stack size
                if (useStack)
                {
                    // The push happens before the trim, so the stack briefly holds maxStackSize +
                    // 1 entries; trimming then discards the oldest.
                    previousStates.Push(currentState);
                    if (previousStates.Count > maxStackSize)
                        ClearStack(maxStackSize);
                }
                else
                    previousState = currentState; // store in the member variable.
                // The target need not be one of the current state's transitions; only the current
                // state's transition count is checked.
                currentState = newState;
            }
        }

        /// <summary>
        /// Transitions from the current state to one of its transitions, picked at random.
        /// </summary>
        public void TransitionRandom()
        {
            // A new Random is seeded from the clock on each call, so calls made close together can
            // pick the same state.
            Random r = new Random();

            if (currentState.StateTransitions.Count > 0)
            {
                // store the state to the stack - up to the max stack size
                if (useStack)
                {
                    previousStates.Push(currentState);
                    if (previousStates.Count > maxStackSize)
                        ClearStack(maxStackSize);
                }
                else
                    previousState = currentState;
                // Next(n) returns a value in 0 to n-1, so the chosen index is always in range.
                currentState = currentState.StateTransitions[r.Next(currentState.StateTransitions.Count)];
            }
        }

        /// <summary>
        /// Transitions from the current state to one of the named states, picked at random.
        /// Note: each name MUST be a transition of the current state.
        /// </summary>
        public void TransitionRandom(string[] states)
        {
            Random r = new Random();
            int stateIndex;

            if (currentState.StateTransitions.Count > 0)
            {
                // store the state to the stack - up to the max stack size
                if (useStack)
                {
                    previousStates.Push(currentState);
                    if (previousStates.Count > maxStackSize)
                        ClearStack(maxStackSize);
                }
                else
                    previousState = currentState;
                stateIndex = r.Next(states.Length);
                // The lookup returns the first transition with the picked name.
                currentState = FindFunction(states[stateIndex]);
            }
        }

        /// <summary>
        /// Searches only the current state's transitions, not the full state list, and returns null
        /// when nothing matches.
        /// </summary>
        private FSMNode FindFunction(string name)
        {
            // find the transiton node in the giver state
            for (int i = 0; i < currentState.StateTransitions.Count; i++)
                // match this node's name
                if (currentState.StateTransitions[i].StateName == name)
                    return currentState.StateTransitions[i];
            return null;
        }

        /// <summary>
        /// If true, the stack will store the transition states and allow decremental 
        /// traversal using the stack. If false, will only be able to step back one state.
        /// </summary>
        public bool UseStack
        {
            get { return useStack; }
            // Switching to stack mode leaves the single previousState unchanged, but
            // TransitionDecrement ignores it while the stack is in use.
            set 
            { 
                useStack = value;
                // Turning the stack off discards its history, so stepping back can then go only
                // one state.
                if (!useStack)
                    previousStates.Clear();
            }
        }

        /// <summary>
        /// Clears all but the top amount of nodes in the stack.
        /// </summary>
        /// <param name="numberToLeave">The number of top nodes to leave intact.</param>
        public void ClearStack(int numberToLeave)
        {
            // Stack order is used to keep the newest entries. Popping them into a temporary stack
            // and pushing them back restores their original order.
            Stack<FSMNode> leaveNodes = new Stack<FSMNode>();  // we need to pop the ones we are leaving
            int count = 0;

            // pull off the nodes we want to leave and push them to another stack
            while (count < numberToLeave)
            {
                // Throws if numberToLeave exceeds the stack's count; the transitions call this
                // only when the count is already larger.
                leaveNodes.Push(previousStates.Pop());
                count++;
            }

            previousStates.Clear();  // clear the stack

            count = 0;
            // re-add the nodes we want to leave - reversing their order
            while (count < numberToLeave)
            {
                previousStates.Push(leaveNodes.Pop());
                count++;
            }
        }

        /// <summary>
        /// Used to set the maximum number of nodes to store in the stack before clearing it.
        /// </summary>
        public int MaxStackSize
        {
            // No check is made on the value. Lowering it takes effect only on the next push, and a
            // negative value makes the trim loop push nothing back.
            get { return maxStackSize; }
            set { maxStackSize = value; }
        }

        /// <summary>
        /// Order matters: the first node is the one BuildFSMStructure and AddState make current.
        /// </summary>
        List<FSMNode> States = new List<FSMNode>();  // a node graph that represents AI states.
        FSMNode currentState;  // the current state this AI is in.
        /// <summary>
        /// Holds one step of history; it is only read when useStack is false.
        /// </summary>
        FSMNode previousState; // the previous state that was set using a non-stack method.
        Stack<FSMNode> previousStates = new Stack<FSMNode>(); // the previous states the AI was in.
        bool useStack = false;  // if false we store the previous node in the member variable rather than the stack
        int maxStackSize = 10;  // the maximum number of items to store in the stack
    }
}
