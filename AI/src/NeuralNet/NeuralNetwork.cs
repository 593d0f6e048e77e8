using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.IO;

namespace AI.NeuralNet
{
    /// <summary>
    /// Allows for the creation and implementation of a generic neural network.
    /// </summary>
    public class NeuralNetwork
    {
        /// <summary>
        /// The position in this list is the key that the channel dictionaries, serialized
        /// source-node indexes and Index all rely on, so nodes must only be appended, never removed
        /// or reordered.
        /// </summary>
        public List<MasterNode> nodes = new List<MasterNode>();
        static SpriteBatch spriteBatch;
        static Texture2D inputNodeImage;
        static Texture2D calculatingNodeImage;
        static Texture2D outputNodeImage;
        private NeuralAlgorythm algorythmType;

        /// <summary>
        /// Load all required assets for the neural network to draw itself.
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="content"></param>
        public static void Initialize(SpriteBatch spriteBatch, ContentManager content)
        {
            NeuralNetwork.spriteBatch = spriteBatch;
            inputNodeImage = content.Load<Texture2D>("InputNode");
            calculatingNodeImage = content.Load<Texture2D>("NeuralNode");
            outputNodeImage = content.Load<Texture2D>("OutputNode");
        }
 
 #region Accessors and Mutators

        private Dictionary<string, int> inputDictionary = new Dictionary<string, int>();
        private Dictionary<string, int> outputDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Starts at 2 for an input layer (LayerID 0) and an output layer; every
        /// AddFeedForwardLayer call raises it by one, and output nodes take LayerID networkDepth -
        /// 1.
        /// </summary>
        private int networkDepth = 2;
        private bool learning = true;
        private float learningRate = 0.1f;

        /// <summary>
        /// Initialize the values for the network in the constructor.
        /// </summary>
        /// <param name="learningRate"></param>
        public NeuralNetwork(float learningRate, NeuralAlgorythm algorythmType)
        {
            this.learningRate = learningRate;
            this.algorythmType = algorythmType;
        }

        /// <summary>
        /// Feed an input value into an input channel.
        /// </summary>
        /// <param name="inputName">Name of the channel</param>
        /// <param name="input">Value to be fed in.</param>
        public void GiveInput(string inputName, float input)
        {
            // ContainsKey followed by TryGetValue looks the name up twice; the cast below throws
            // if the stored index does not point at an InputNode.
            if (inputDictionary.ContainsKey(inputName))
            {
                int key;
                inputDictionary.TryGetValue(inputName, out key);
                ((InputNode)nodes[key]).Input = input;
            }
            else
            {
                throw new Exception("Neural network does not contain input channel " + inputName + ", check spelling.");
            }
        }

        /// <summary>
        /// Read the output of an output channel
        /// </summary>
        /// <param name="outputName"></param>
        /// <returns></returns>
        public float GetOuput(string outputName)
        {
            int key;
            float toOutput;
            if (outputDictionary.ContainsKey(outputName))
            {
                outputDictionary.TryGetValue(outputName, out key);
                toOutput = ((OutputNode)nodes[key]).Output;
            }
            else
            {
                throw new Exception("Neural network does not contain output channel " + outputName + ", check spelling.");
            }

            return toOutput;
        }

        /// <summary>
        /// Set all inputs to the desired value.
        /// </summary>
        /// <param name="input"></param>
        public void SetAllInputsTo(float input)
        {
            // Copying the values first gives an indexable array of node positions; for an empty
            // input dictionary the loop below does nothing.
            int[] inputIndexes = new Int32[inputDictionary.Count];
            inputDictionary.Values.CopyTo(inputIndexes, 0);

            for (int i = 0; i < inputIndexes.Length; i++)
            {
                ((InputNode)nodes[inputIndexes[i]]).Input = input;
            }
        }

        /// <summary>
        /// Feeds a single set of values into a multiple set of inputs
        /// </summary>
        /// <param name="singleInput"></param>
        /// <param name="manyInputs"></param>
        public void SingleToMany(string singleInput, string[] manyInputs)
        {
            for (int i = 0; i < manyInputs.Length; i++)
            {
                if (manyInputs[i] == singleInput)
                {
                    GiveInput(manyInputs[i], 1.0f);
                }
                else
                {
                    GiveInput(manyInputs[i], -1.0f);
                }
            }
        }

        /// <summary>
        /// Feeds a single set of values into a multiple set of inputs
        /// </summary>
        /// <param name="singleInput"></param>
        /// <param name="manyInputs"></param>
        /// <param name="singleValue"></param>
        /// <param name="manyValue"></param>
        public void SingleToMany(string singleInput, string[] manyInputs, float singleValue, float manyValue)
        {
            for (int i = 0; i < manyInputs.Length; i++)
            {
                if (manyInputs[i] == singleInput)
                {
                    GiveInput(manyInputs[i], singleValue);
                }
                else
                {
                    GiveInput(manyInputs[i], manyValue);
                }
            }
        }

        /// <summary>
        /// Returns which of the outputs has the highest value
        /// </summary>
        /// <param name="manyOutputs"></param>
        /// <returns></returns>
        public string SingleFromMany(string[] manyOutputs)
        {
            // The best value starts below any output, so negative outputs are compared too. An
            // empty array throws on manyOutputs[0].
            float currentBest = float.MinValue;
            string highest = manyOutputs[0];
            for (int i = 0; i < manyOutputs.Length; i++)
            {
                float thisOne = GetOuput(manyOutputs[i]);
                // Strict greater-than means that on a tie the earlier name in the array is kept.
                if (thisOne > currentBest)
                {
                    currentBest = thisOne;
                    highest = manyOutputs[i];
                }
            }

            return highest;
        }

        /// <summary>
        /// Set specific inputs to a given value.
        /// </summary>
        /// <param name="inputNames">Array of channel names</param>
        /// <param name="input">Value to input</param>
        public void SetSelectedInputsTo(string[] inputNames, float input)
        {
            // Names are applied in order, so if a later name is missing the earlier inputs have
            // already been changed before the exception is thrown.
            foreach (string name in inputNames)
            {
                int index;

                if (inputDictionary.ContainsKey(name))
                {
                    inputDictionary.TryGetValue(name, out index);
                    ((InputNode)nodes[index]).Input = input;
                }
                else
                {
                    throw new Exception("Neural network does not contain input channel " + name + ", check spelling.");
                }
            }
        }

        /// <summary>
        /// Runs the update method of all nodes within the network, causing the output nodes
        /// to reflect the new input values.
        /// </summary>
        public void Update()
        {
            // Nodes update in list order, which is their order of creation; a node reads its
            // sources' current Output, so layers must be added before the layers that feed from
            // them, or it will read last frame's values.
            foreach (MasterNode node in nodes)
            {
                node.Update();
            }
        }

        /// <summary>
        /// Gets or sets whether the network is flagged as learning.
        /// </summary>
        public bool LearningOn
        {
            get { return learning; }
            set { learning = value; }
        }

        /// <summary>
        /// Sends feedback values to the network, simulating backpropagation which will
        /// provide feed forward learning of the network.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="outputs">A list of desired output feedback values</param>
        public void FeedBackAbsolute(GameTime gameTime, List<DesiredOutput> outputs)
        {
            // Feedback for each listed output is pushed into that node and, through SendFeedback,
            // recursively into every node it links to, so a shared source node receives the sum
            // from all of its dependents.
            for (int i = 0; i < outputs.Count; i++)
            {
                int index;
                if (outputDictionary.ContainsKey(outputs[i].OutputName))
                {
                    outputDictionary.TryGetValue(outputs[i].OutputName, out index);
                    nodes[index].SendFeedback(outputs[i].DesiredValue);
                }
                else
                {
                    throw new Exception("Neural network does not contain output channel " + outputs[i].OutputName + ", check spelling.");
                }
            }

            // Weights are changed only after all feedback has been collected; CalculateFeedback
            // also clears each node's feedback ready for the next call.
            foreach (MasterNode node in nodes)
            {
                node.CalculateFeedback();
            }
        }

        /// <summary>
        /// Sends feedback values to the network, simulating backpropagation which will
        /// provide feed forward learning of the network.  This algorythm is different in the way
        /// that it uses and lessens the current output based upon the desired output.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="outputs">A list of desired output feedback values</param>
        public void FeedBackRelative(GameTime gameTime, List<DesiredOutput> outputs)
        {
            for (int i = 0; i < outputs.Count; i++)
            {
                int index;
                if (outputDictionary.ContainsKey(outputs[i].OutputName))
                {
                    outputDictionary.TryGetValue(outputs[i].OutputName, out index);
                    // The desired value is multiplied by the current output, so an output of 0
                    // sends no feedback. Example: output 0.5 with desired -1 sends -0.5.
                    nodes[index].SendFeedback(nodes[index].Output * outputs[i].DesiredValue);
                }
                else
                {
                    throw new Exception("Neural network does not contain output channel " + outputs[i].OutputName + ", check spelling.");
                }
            }

            foreach (MasterNode node in nodes)
            {
                node.CalculateFeedback();
            }
        }

        /// <summary>
        /// Adds a new layer of nodes fully connected to the last layer.  These nodes
        /// start with link weights of 0.0f.
        /// </summary>
        /// <param name="layerWidth">Number of nodes to add in this layer.</param>
        public void AddFeedForwardLayer(int layerWidth)
        {
            // Layer IDs are set from the new depth: with depth 3 the new nodes get LayerID 1 and
            // link to every node in layer 0.
            networkDepth++;
            for (int i = 0; i < layerWidth; i++)
            {
                // Every node in the new layer links to the nodes of the previous layer only, each
                // link starting at weight 0.0f.
                CalculatingNode currentNode = new CalculatingNode(networkDepth - 2, learningRate, algorythmType);
                for (int j = 0; j < nodes.Count; j++)
                {
                    if (nodes[j].LayerID == currentNode.LayerID - 1)
                    {
                        currentNode.LinkToNode(nodes[j], 0.0f);
                    }
                }

                // Nodes are added after the loop over nodes, so the ones in this layer never link
                // to each other.
                nodes.Add(currentNode);
            }
        }

        /// <summary>
        /// Create a new input node inside the neural network.
        /// </summary>
        /// <param name="name"></param>
        public void AddInput(string name)
        {
            MasterNode currentNode = new InputNode();

            if (!inputDictionary.ContainsKey(name))
            {
                nodes.Add(currentNode);
                // The index stored is the node's position in the list, which stays valid only
                // while nodes are never removed.
                inputDictionary.Add(name, (nodes.Count - 1));
            }
            else
            {
                throw new Exception("Input channel " + name + " already exists, specify another name.");
            }
        }

        /// <summary>
        /// Create a new output node inside the neural network
        /// </summary>
        /// <param name="name"></param>
        public void AddOutput(string name)
        {
            AddOutput(name, 0.0f);
        }

        /// <summary>
        /// Create a new output node with a specified bias to last layer inside the neural network
        /// </summary>
        /// <param name="name"></param>
        private void AddOutput(string name, float bias)
        {
            if (!outputDictionary.ContainsKey(name))
            {
                // The starting link weight is clamped to [-1, 1], the same range the weights are
                // kept in during learning.
                if (bias > 1.0f)
                {
                    bias = 1.0f;
                }
                else if (bias < -1.0f)
                {
                    bias = -1.0f;
                }

                // The output node gets LayerID networkDepth - 1 and links to the nodes at LayerID
                // networkDepth - 2, so outputs should be added after all hidden layers; a layer
                // added later is not linked to them.
                OutputNode currentNode = new OutputNode(networkDepth, learningRate, algorythmType);
                nodes.Add(currentNode);
                outputDictionary.Add(name, (nodes.Count - 1));

                foreach (MasterNode node in nodes)
                {
                    if (node.LayerID == networkDepth - 2 && networkDepth > 1)
                    {
                        currentNode.LinkToNode(node, bias);
                    }
                }
            }
            else
            {
                throw new Exception("Output channel " + name + " already exists, specify another name.");
            }
        }

        /// <summary>
        /// Adds an existing node to the end of the node list.
        /// </summary>
        /// <param name="node"></param>
        public void AddNode(MasterNode node)
        {
            nodes.Add(node);
        }
 #endregion

 #region Debugging and Serialization

        /// <summary>
        /// Maps input channel names to node indexes.
        /// </summary>
        public Dictionary<string, int> InputDictionary
        {
            get { return inputDictionary; }
            set { inputDictionary = value; }
        }

        /// <summary>
        /// Maps output channel names to node indexes.
        /// </summary>
        public Dictionary<string, int> OutputDictionary
        {
            get { return outputDictionary; }
            set { outputDictionary = value; }
        }

        /// <summary>
        /// The number of layers in the network; can only be set while it is still 2.
        /// </summary>
        public int NetworkDepth
        {
            get { return networkDepth; }
            // Only the first assignment after construction changes the value, which lets
            // DeSerialize restore the saved depth while later writes are ignored.
            set { if (networkDepth == 2) networkDepth = value; }
        }

        /// <summary>
        /// Load a network saved to disk.
        /// </summary>
        /// <returns></returns>
        public static NeuralNetwork LoadNetworkFromFile()
        {
            NeuralNetwork networkToLoad;
            using FileStream fileL = File.Open("neuralNetwork.nnw", FileMode.Open);
            XmlSerializer serializerL = new XmlSerializer(typeof(SerialNeuralNetwork));
            networkToLoad = ((SerialNeuralNetwork)serializerL.Deserialize(fileL)).DeSerialize();

            return networkToLoad;
        }

        /// <summary>
        /// Load a network saved to a given filename.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static NeuralNetwork LoadNetworkFromFile(string fileName)
        {
            NeuralNetwork networkToLoad;
            using FileStream fileL = File.Open(fileName, FileMode.Open);
            XmlSerializer serializerL = new XmlSerializer(typeof(SerialNeuralNetwork));
            networkToLoad = ((SerialNeuralNetwork)serializerL.Deserialize(fileL)).DeSerialize();

            return networkToLoad;
        }

        /// <summary>
        /// Save the network to disk.
        /// </summary>
        public void SaveNetworkToFile()
        {
            // FileMode.Create overwrites any existing file of this name in the working directory.
            FileStream file = File.Open("neuralNetwork.nnw", FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(SerialNeuralNetwork));

            serializer.Serialize(file, this.Serialize());

            file.Close();
        }

        /// <summary>
        /// Save the network to disk given a fileName
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveNetworkToFile(string fileName)
        {
            FileStream file = File.Open(fileName, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(SerialNeuralNetwork));

            serializer.Serialize(file, this.Serialize());

            file.Close();
        }

        /// <summary>
        /// Creat a serializable copy of the neural network for the purposes
        /// of saving to disk.
        /// </summary>
        /// <returns></returns>
        [XmlInclude(typeof(SerialOutputNode))]
        [XmlInclude(typeof(SerialCalculatingNode))]
        [XmlInclude(typeof(SerialInputNode))]
        private SerialNeuralNetwork Serialize()
        {
            SerialNeuralNetwork toSerialize = new SerialNeuralNetwork();

            toSerialize.inputDictionaryStrings = new string[this.inputDictionary.Keys.Count];
            toSerialize.inputDictionaryInts = new int[this.inputDictionary.Values.Count];

            toSerialize.outputDictionaryStrings = new string[this.outputDictionary.Keys.Count];
            toSerialize.outputDictionaryInts = new int[this.outputDictionary.Values.Count];

            // Each pass copies the whole key and value collections again, so the loop's only
            // effect is to skip the copy when the dictionary is empty; keys and values come out in
            // matching order.
            for (int i = 0; i < inputDictionary.Count; i++)
            {
                this.inputDictionary.Keys.CopyTo(toSerialize.inputDictionaryStrings, 0);
                this.inputDictionary.Values.CopyTo(toSerialize.inputDictionaryInts, 0);
            }
            for (int i = 0; i < outputDictionary.Count; i++)
            {
                this.outputDictionary.Keys.CopyTo(toSerialize.outputDictionaryStrings, 0);
                this.outputDictionary.Values.CopyTo(toSerialize.outputDictionaryInts, 0);
            }

            toSerialize.learning = this.learning;
            toSerialize.learningRate = this.learningRate;
            toSerialize.networkDepth = this.networkDepth;
            toSerialize.algorythmType = this.algorythmType;

            toSerialize.nodes = new List<SerialMasterNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                // Indexes are refreshed here so each node's serialized source list refers to its
                // current list position.
                nodes[i].Index = i;
                toSerialize.nodes.Add(nodes[i].Serialize());
            }

            return toSerialize;
        }

        /// <summary>
        /// A special method for drawing the neural network in a stylistic way.
        /// </summary>
        public void DrawNetwork()
        {
            int currentNode = 0;
            Rectangle nodeRec = new Rectangle(0, 0, 10, 10);
            // Layers are stacked 15 pixels apart on a 600-pixel-high area. Example: depth 3 puts
            // inputs at y 555, the one hidden layer at 570 and outputs at 585.
            nodeRec.Y = 600 - (networkDepth * 15);

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].LayerID == 0)
                {
                    nodeRec.X = currentNode;
                    if (nodes[i].Output < 0)
                    {
                        // The output is negative here, so -2550 * Output sets the red channel.
                        spriteBatch.Draw(inputNodeImage, nodeRec, new Color((byte)(-2550 * nodes[i].Output), 0, 0));
                    }
                    else if (nodes[i].Output > 0)
                    {
                        spriteBatch.Draw(inputNodeImage, nodeRec, new Color(0, (byte)(2550 * nodes[i].Output), 0));
                    }
                    else
                    {
                        spriteBatch.Draw(inputNodeImage, nodeRec, Color.White);
                    }
                    currentNode += 15;
                }
            }

            // Hidden layers are those with IDs from 1 through networkDepth - 2; with depth 2 this
            // loop draws nothing.
            for (int j = 1; j < networkDepth - 1; j++)
            {
                currentNode = 0;
                nodeRec.Y = nodeRec.Y + 15;

                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i].LayerID == j)
                    {
                        nodeRec.X = currentNode;
                        if (nodes[i].Output < 0)
                        {
                            spriteBatch.Draw(calculatingNodeImage, nodeRec, new Color((byte)(-2550 * nodes[i].Output), 0, 0));
                        }
                        else if (nodes[i].Output > 0)
                        {
                            spriteBatch.Draw(calculatingNodeImage, nodeRec, new Color(0, (byte)(2550 * nodes[i].Output), 0));
                        }
                        else
                        {
                            spriteBatch.Draw(calculatingNodeImage, nodeRec, Color.White);
                        }
                        currentNode += 15;
                    }
                }
            }

            nodeRec.Y = 585;
            currentNode = 0;

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].LayerID == networkDepth - 1)
                {
                    nodeRec.X = currentNode;
                    if (nodes[i].Output < 0)
                    {
                        spriteBatch.Draw(outputNodeImage, nodeRec, new Color((byte)(-2550 * nodes[i].Output), 0, 0));
                    }
                    else if (nodes[i].Output > 0)
                    {
                        spriteBatch.Draw(outputNodeImage, nodeRec, new Color(0, (byte)(2550 * nodes[i].Output), 0));
                    }
                    else
                    {
                        spriteBatch.Draw(outputNodeImage, nodeRec, Color.White);
                    }
                    currentNode += 15;
                }
            }

            // The marker at (300, 550) is green while learning is on and red while it is off.
            nodeRec.X = 300;
            nodeRec.Y = 550;

            if (learning)
            {
                spriteBatch.Draw(calculatingNodeImage, nodeRec, Color.Green);
            }
            else
            {
                spriteBatch.Draw(calculatingNodeImage, nodeRec, Color.Red);
            }
        }
 #endregion
    }
}
