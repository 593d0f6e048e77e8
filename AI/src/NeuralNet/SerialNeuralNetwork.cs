/*
 * Holds a network and its nodes as plain public fields for XML storage and rebuilds live objects
 * from them. Each serial node type rebuilds its matching node type.
 * SerialNeuralNetwork.DeSerialize restores the settings and the name maps, adds the rebuilt nodes
 * in saved order, and then relinks each non-input node to its sources by stored position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AI.NeuralNet
{
    /// <summary>
    /// A neural network in a serializable format for storing to disk.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SerialOutputNode))]
    [XmlInclude(typeof(SerialInputNode))]
    public class SerialNeuralNetwork
    {
        /// <summary>
        /// List position matters: it is the index that sourceNodes and the dictionary ints refer
        /// to.
        /// </summary>
        public List<SerialMasterNode> nodes;
        public string[] inputDictionaryStrings;
        public int[] inputDictionaryInts;
        public string[] outputDictionaryStrings;
        public int[] outputDictionaryInts;
        public int networkDepth;
        public bool learning;
        public float learningRate;
        public NeuralAlgorythm algorythmType;

        /// <summary>
        /// Convert from a serializable format back into a neural network.
        /// </summary>
        /// <returns></returns>
        public NeuralNetwork DeSerialize()
        {
            NeuralNetwork toDeSerial = new NeuralNetwork(learningRate, algorythmType);

            toDeSerial.LearningOn = this.learning;
            // This takes effect because a newly built network still has depth 2.
            toDeSerial.NetworkDepth = this.networkDepth;

            for (int i = 0; i < inputDictionaryStrings.Length; i++)
            {
                toDeSerial.InputDictionary.Add(inputDictionaryStrings[i], inputDictionaryInts[i]);
            }

            // Adding nodes in stored order keeps each one at the position its saved index names.
            foreach (SerialMasterNode node in this.nodes)
            {
                toDeSerial.AddNode(node.DeSerialize());
            }

            for (int i = 0; i < outputDictionaryStrings.Length; i++)
            {
                toDeSerial.OutputDictionary.Add(outputDictionaryStrings[i], outputDictionaryInts[i]);

            }

            // Relinking comes last because sources are looked up by position, so all nodes must
            // exist first. Every entry above layer 0 is cast to SerialCalculatingNode, so such
            // entries must be calculating or output nodes.
            for (int i = 0; i < toDeSerial.nodes.Count; i++)
            {
                if (toDeSerial.nodes[i].LayerID > 0)
                {
                    for (int j = 0; j < ((SerialCalculatingNode)this.nodes[i]).sourceNodes.Count; j++)
                    {
                        toDeSerial.nodes[i].Relink(toDeSerial.nodes[((SerialCalculatingNode)this.nodes[i]).sourceNodes[j]]);
                    }
                }
            }

            return toDeSerial;
        }
    }

    /// <summary>
    /// A generic serial masternode to support other serial node types.
    /// </summary>
    [Serializable]
    public class SerialMasterNode
    {
        public int layerID = 0;
        public int index;
        public NeuralAlgorythm algorythmType;

        /// <summary>
        /// Restores only Index; layerID and algorythmType stay at the new node's defaults.
        /// </summary>
        public virtual MasterNode DeSerialize()
        {
            MasterNode toDeserial = new MasterNode();
            toDeserial.Index = this.index;

            return toDeserial;
        }
    }

    /// <summary>
    /// A serial format of InputNode.
    /// </summary>
    [Serializable]
    public class SerialInputNode : SerialMasterNode
    {
        public override MasterNode DeSerialize()
        {
            InputNode toDeserial = new InputNode();
            toDeserial.Index = this.index;

            return toDeserial;
        }
    }

    /// <summary>
    /// A serial format of CalculatingNode.
    /// </summary>
    [Serializable]
    public class SerialCalculatingNode : SerialMasterNode
    {
        public List<int> sourceNodes;
        public List<float> sourceNodeBias;
        public float learningRate;
        public float bias;
        public int biasBase;
        public float feedback;

        public override MasterNode DeSerialize()
        {
            CalculatingNode toDeserial = new CalculatingNode(this.layerID, this.learningRate, this.algorythmType);
            // The Bias and BiasBase setters clamp the stored values to their ranges; source nodes
            // stay empty until SerialNeuralNetwork.DeSerialize relinks them.
            toDeserial.Bias = this.bias;
            toDeserial.BiasBase = this.biasBase;
            toDeserial.SourceNodeBias = this.sourceNodeBias;
            toDeserial.Index = this.index;

            return toDeserial;
        }
    }

    /// <summary>
    /// A serial format of OutputNode.
    /// </summary>
    [Serializable]
    public class SerialOutputNode : SerialCalculatingNode
    {
        public string outputName;

        public override MasterNode DeSerialize()
        {
            // OutputNode sets its layer to the passed depth minus one, so passing layerID + 1
            // restores the saved layer: a stored 2 becomes 3 here and then 2.
            OutputNode toDeserial = new OutputNode(this.layerID + 1, this.learningRate, this.algorythmType);
            toDeserial.Bias = this.bias;
            toDeserial.BiasBase = this.biasBase;
            toDeserial.SourceNodeBias = this.sourceNodeBias;
            toDeserial.SourceNodes.Clear();
            toDeserial.Index = this.index;

            return toDeserial;
        }
    }
}
