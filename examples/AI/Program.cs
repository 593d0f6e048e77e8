/*
 * Steps a three-state machine through its transitions, then trains a small network and checks that
 * saving and loading keeps its outputs. The machine's links form a cycle of Idle to Searching to
 * Attacking and back. Each Update runs the current state's delegate, so the printed lines trace
 * each move. The network has two inputs, a hidden layer of three and two outputs. PrintOutputs
 * gives it the same two inputs every time, so its printed outputs change only through training.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AI.FiniteStateMachine;
using AI.NeuralNet;

namespace AIExample
{
    /// <summary>
    /// Runs a small finite state machine and trains, saves and loads a small neural network.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            FSMStructure<object> machine = new FSMStructure<object>();
            foreach (string name in new string[] { "Idle", "Searching", "Attacking" })
            {
                // Since C# 5, a foreach variable is fresh for each pass, so each delegate prints
                // its own state's name rather than the last one.
                machine.AddState(new DelegateNode(delegate { Console.WriteLine("State: " + name); }), name);
            }
            machine.AddTransition("Idle", "Searching");
            machine.AddTransition("Searching", "Attacking");
            machine.AddTransition("Attacking", "Idle");
            // This is set before any transition, so the stack holds every move made below,
            // including the one that TransitionDecrement steps back over.
            machine.UseStack = true;
            machine.Update();
            machine.TransitionTo("Searching");
            machine.Update();
            machine.TransitionIncrement();
            machine.Update();
            machine.TransitionDecrement();
            machine.Update();

            // Hyperbolic is the tanh activation (see the activation test), so each output stays
            // between -1 and 1.
            NeuralNetwork network = new NeuralNetwork(0.1f, NeuralAlgorythm.Hyperbolic);
            network.AddInput("A");
            network.AddInput("B");
            network.AddFeedForwardLayer(3);
            network.AddOutput("Left");
            network.AddOutput("Right");
            List<DesiredOutput> desired = new List<DesiredOutput>();
            desired.Add(new DesiredOutput { OutputName = "Left", DesiredValue = -0.5f });
            desired.Add(new DesiredOutput { OutputName = "Right", DesiredValue = 0.5f });
            // Each round prints before it trains, so round 0 shows the untrained outputs and the
            // fifth feedback step shows only in "Before save".
            for (int i = 0; i < 5; i++)
            {
                PrintOutputs("Round " + i, network);
                network.FeedBackAbsolute(new GameTime(), desired);
            }
            PrintOutputs("Before save", network);
            // Prints whichever of the listed names has the higher output.
            Console.WriteLine("Highest: " + network.SingleFromMany(new string[] { "Left", "Right" }));
            network.SaveNetworkToFile("example.nnw");
            // No training happens between the two prints, so this line is expected to match
            // "Before save".
            PrintOutputs("After load", NeuralNetwork.LoadNetworkFromFile("example.nnw"));
        }

        /// <summary>
        /// Feeds the network its inputs, updates it and prints both outputs.
        /// </summary>
        static void PrintOutputs(string label, NeuralNetwork network)
        {
            network.GiveInput("A", 0.25f);
            network.GiveInput("B", -0.75f);
            // Update has to follow GiveInput, or GetOuput still returns values from the earlier
            // inputs.
            network.Update();
            Console.WriteLine(label + ": Left " + network.GetOuput("Left") + ", Right " + network.GetOuput("Right"));
        }
    }
}
