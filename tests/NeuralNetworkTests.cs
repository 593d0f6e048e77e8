/*
 * Tests the network's named inputs and outputs, its feedback, its file round trip and its
 * activation kinds. Inputs are checked through the input node's stored output, so clamping can be
 * seen. Outputs are read after Update. A fresh network outputs 1 on each output, and several
 * assertions rely on that. The last test builds a single calculating node, so each activation can
 * be checked against a known sum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AI.NeuralNet;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class NeuralNetworkTests
    {
        /// <summary>
        /// Three inputs, a hidden layer of four and two outputs, as the game builds its networks.
        /// </summary>
        static NeuralNetwork Network()
        {
            NeuralNetwork network = new NeuralNetwork(0.1f, NeuralAlgorythm.Hyperbolic);
            network.AddInput("A");
            network.AddInput("B");
            network.AddInput("C");
            network.AddFeedForwardLayer(4);
            network.AddOutput("X");
            network.AddOutput("Y");
            return network;
        }

        static float Input(NeuralNetwork network, string name)
        {
            // The input dictionary maps a name to its index in nodes. The value read is what the
            // node stores after clamping.
            return network.nodes[network.InputDictionary[name]].Output;
        }

        static List<DesiredOutput> Desired(string name, float value)
        {
            return new List<DesiredOutput> { new DesiredOutput { OutputName = name, DesiredValue = value } };
        }

        [Fact]
        public void ChannelsTakeInputsAndNameTheHighestOutput()
        {
            NeuralNetwork network = Network();
            string[] inputs = { "A", "B", "C" };

            network.GiveInput("A", 0.5f);
            Assert.Equal(0.5f, Input(network, "A"));
            // Values outside [-1, 1] are clamped, so 3 becomes 1 and -3 becomes -1.
            network.GiveInput("A", 3f);
            network.GiveInput("B", -3f);
            Assert.Equal(new[] { 1f, -1f }, new[] { Input(network, "A"), Input(network, "B") });

            network.SetAllInputsTo(0.25f);
            Assert.Equal(new[] { 0.25f, 0.25f, 0.25f }, Array.ConvertAll(inputs, name => Input(network, name)));
            network.SetSelectedInputsTo(new[] { "A", "C" }, -0.5f);
            Assert.Equal(new[] { -0.5f, 0.25f, -0.5f }, Array.ConvertAll(inputs, name => Input(network, name)));
            // With no values given, the named input gets 1 and every other listed input gets -1.
            network.SingleToMany("B", inputs);
            Assert.Equal(new[] { -1f, 1f, -1f }, Array.ConvertAll(inputs, name => Input(network, name)));
            // The values given replace 1 and -1: the named input gets 0.75, the others 0.1.
            network.SingleToMany("C", inputs, 0.75f, 0.1f);
            Assert.Equal(new[] { 0.1f, 0.1f, 0.75f }, Array.ConvertAll(inputs, name => Input(network, name)));

            // Both outputs start at 1: the tie goes to the first name, until X is trained down.
            network.Update();
            Assert.Equal("X", network.SingleFromMany(new[] { "X", "Y" }));
            // One absolute step toward -1 is enough to bring X below Y's 1.
            network.FeedBackAbsolute(new GameTime(), Desired("X", -1f));
            network.Update();
            Assert.Equal("Y", network.SingleFromMany(new[] { "X", "Y" }));
            // With every output negative, the highest is still the one named.
            network.nodes[network.OutputDictionary["X"]].Bias = -0.8f;
            network.nodes[network.OutputDictionary["Y"]].Bias = -0.3f;
            network.Update();
            Assert.Equal("Y", network.SingleFromMany(new[] { "X", "Y" }));

            // Assert.Throws needs the exact type, so unknown names must raise a plain Exception
            // and not a subclass of it.
            Assert.Throws<Exception>(() => network.GiveInput("D", 0f));
            Assert.Throws<Exception>(() => network.SetSelectedInputsTo(new[] { "A", "D" }, 0f));
            Assert.Throws<Exception>(() => network.GetOuput("Z"));
            Assert.Throws<Exception>(() => network.FeedBackAbsolute(new GameTime(), Desired("Z", 0f)));
            // Adding a name that already exists is also rejected.
            Assert.Throws<Exception>(() => network.AddInput("A"));
            Assert.Throws<Exception>(() => network.AddOutput("X"));
        }

        [Fact]
        public void FeedbackTowardMinusOneLowersTheOutput()
        {
            NeuralNetwork absolute = Network();
            NeuralNetwork relative = Network();
            // Update runs before the first read, and the untrained X reads exactly 1.
            absolute.Update();
            relative.Update();
            Assert.Equal(1f, absolute.GetOuput("X"));

            for (int i = 0; i < 3; i++)
            {
                absolute.FeedBackAbsolute(new GameTime(), Desired("X", -1f));
                relative.FeedBackRelative(new GameTime(), Desired("X", -1f));
            }
            absolute.Update();
            relative.Update();

            // The 0.9 bound only asks that three steps lower X, not that it reaches -1.
            Assert.True(absolute.GetOuput("X") < 0.9f, "absolute " + absolute.GetOuput("X"));
            Assert.True(relative.GetOuput("X") < 0.9f, "relative " + relative.GetOuput("X"));
        }

        [Fact]
        public void ANetworkSavedToANamedFileLoadsBackTheSame()
        {
            // A unique temporary file keeps this test apart from the game's fixed
            // neuralNetwork.nnw and from other runs.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".nnw");
            NeuralNetwork network = Network();
            for (int i = 0; i < 5; i++)
            {
                network.SingleToMany("B", new[] { "A", "B", "C" }, 0.8f, -0.3f);
                network.Update();
                network.FeedBackAbsolute(new GameTime(), Desired("Y", -0.5f));
            }

            network.SaveNetworkToFile(file);
            NeuralNetwork loaded = NeuralNetwork.LoadNetworkFromFile(file);
            File.Delete(file);
            foreach (NeuralNetwork each in new[] { network, loaded })
            {
                // These inputs differ from the training ones, so equal outputs show the weights
                // came back, not just the last outputs.
                each.SingleToMany("A", new[] { "A", "B", "C" }, 0.6f, -0.2f);
                each.Update();
            }

            Assert.Equal(network.GetOuput("X"), loaded.GetOuput("X"));
            Assert.Equal(network.GetOuput("Y"), loaded.GetOuput("Y"));
            // Shows that training changed Y. Otherwise equal outputs could just be both networks
            // at their starting value of 1.
            Assert.NotEqual(1f, loaded.GetOuput("Y"));
            // Node indices must come back in the same order, or the links would point at the wrong
            // nodes.
            Assert.Equal(network.nodes.ConvertAll(node => node.Index), loaded.nodes.ConvertAll(node => node.Index));
            // Once the file is deleted, loading must raise FileNotFoundException in particular.
            Assert.Throws<FileNotFoundException>(() => NeuralNetwork.LoadNetworkFromFile(file));
        }

        [Fact]
        public void EachActivationKindShapesTheNodeOutput()
        {
            // A node fed an input of 1 at weight 1, plus its bias: the raw sum is 1 + bias.
            Func<NeuralAlgorythm, float, float> output = (kind, bias) =>
            {
                InputNode input = new InputNode();
                input.Input = 1f;
                CalculatingNode node = new CalculatingNode(1, 0.1f, kind);
                // At weight 1 the input adds 1, so the bias alone sets the raw sum passed to the
                // activation.
                node.LinkToNode(input, 1f);
                node.Bias = bias;
                node.Update();
                return node.Output;
            };

            // A raw sum of 2 is capped to 1. The uncapped kind passes the 2 through.
            Assert.Equal(1f, output(NeuralAlgorythm.LinearCapped, 1f));
            Assert.Equal(2f, output(NeuralAlgorythm.LinearUncapped, 1f));
            // A raw sum of 0.5 cubed gives 0.125.
            Assert.Equal(0.125f, output(NeuralAlgorythm.Cubic, -0.5f), 6);
            Assert.Equal((float)Math.Tanh(0.5), output(NeuralAlgorythm.Hyperbolic, -0.5f), 6);
            // The expected value is 0.5 × 0.0001, the same factor that MicroLogistic's expectation
            // applies below.
            Assert.Equal(0.00005f, output(NeuralAlgorythm.Microfied, -0.5f), 8);
            // Logistic is steep: a raw sum of 0.01 already gives 1 / (1 + e^-1) - 0.5.
            float logistic = (float)(1.0 / (1.0 + Math.Exp(-1.0)) - 0.5);
            Assert.Equal(logistic, output(NeuralAlgorythm.Logistic, -0.99f), 4);
            // MicroLogistic is expected to be Logistic's result scaled by 0.0001.
            Assert.Equal(logistic * 0.0001f, output(NeuralAlgorythm.MicroLogistic, -0.99f), 8);
        }
    }
}
