/*
 * Defines the network's node types and how values and learning move through them. InputNode holds
 * a clamped value set from outside; CalculatingNode sums its sources' activated outputs times
 * per-link weights and adds a bias term; OutputNode is a CalculatingNode whose own Output getter
 * clamps to [-1, 1]. Learning happens in two phases: SendFeedback adds a value to a node and
 * pushes it down to every source, then CalculateFeedback moves the bias and weights toward that
 * total and clears it. Serialize turns each node into its serial counterpart and records sources
 * by Index so they can be relinked later, and DesiredOutput carries a clamped target value for one
 * named output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AI.NeuralNet
{
    /// <summary>
    /// Base class for generic nodes within NeuralNetwork class.
    /// </summary>
    public class MasterNode
    {
        /// <summary>
        /// Raw value before activation, set by Update as a weighted sum or by InputNode.Input
        /// directly; the base Output getter applies the activation to a copy and leaves this field
        /// as it is.
        /// </summary>
        protected float output;
        protected float bias = 1.0f;
        /// <summary>
        /// Multiplier on bias in Update and CalculateFeedback; the BiasBase setter limits it to -1,
        /// 0 or 1.
        /// </summary>
        protected int biasBase = 1;
        protected int layerID;
        protected int index;
        protected NeuralAlgorythm algorythmType;

        public virtual void Update()
        {
        }

        /// <summary>
        /// The base learning step only zeroes the output, and InputNode inherits it, so an input on
        /// which this runs reads 0 until Input is set again.
        /// </summary>
        public virtual void CalculateFeedback()
        {
            output = 0.0f;
        }

        /// <summary>
        /// Does nothing here, so feedback that CalculatingNode pushes down stops at input nodes.
        /// </summary>
        public virtual void SendFeedback(float feedback)
        {
        }

        public int Index
        {
            get{ return index; }
            set{ index = value; }
        }

        public float Output
        {
            get
            {
                float toOutput = this.output;
                // Applies the activation chosen by algorythmType to a copy of the raw output; a
                // value with no case here is returned unchanged.
                switch (algorythmType)
                {
                    case NeuralAlgorythm.LinearCapped:

                        if (toOutput > 1.0f)
                        {
                            toOutput = 1.0f;
                        }
                        else if (toOutput < -1.0f)
                        {
                            toOutput = -1.0f;
                        }
                        break;

                    case NeuralAlgorythm.Cubic:
                        // Cubing keeps the sign: 0.5 gives 0.125 and -2 gives -8.
                        toOutput = (float)(Math.Pow(toOutput, 3.0));
                        break;

                    case NeuralAlgorythm.Hyperbolic:
                        // This is the hyperbolic tangent written out with exponentials, so results
                        // lie in (-1, 1); 0.5 maps to about 0.462.
                        toOutput = (float)((Math.Pow(Math.E, toOutput) - Math.Pow(Math.E, -toOutput)) / (Math.Pow(Math.E, toOutput) + Math.Pow(Math.E, -toOutput)));
                        break;

                    case NeuralAlgorythm.Microfied:
                        toOutput *= 0.0001f;
                        break;

                    case NeuralAlgorythm.Logistic:
                        // A logistic curve made 100 times steeper and shifted down by 0.5, so
                        // results lie in (-0.5, 0.5): 0 gives 0, and 0.01 gives 1 / (1 + e^-1) -
                        // 0.5, about 0.231.
                        toOutput = (float)(1.0 / (1.0 + Math.Pow(Math.E, -toOutput * 100))) - 0.5f;
                        break;

                    case NeuralAlgorythm.LinearUncapped:
                        break;
                    case NeuralAlgorythm.MicroLogistic:
                        // The same steep logistic as above, then scaled by 0.0001, so results lie
                        // within (-0.00005, 0.00005).
                        toOutput = (float)(1.0 / (1.0 + Math.Pow(Math.E, -toOutput * 100))) - 0.5f;
                        toOutput *= 0.0001f;
                        break; 
                }

                return toOutput;
            }
        }

        public int LayerID
        {
            get
            {
                return this.layerID;
            }
        }

        public float Bias
        {
            get
            {
                return this.bias;
            }
            set
            {
                // Clamped to [-1, 1]; for example, 1.7 is stored as 1.
                this.bias = value;
                if (this.bias > 1.0f)
                {
                    this.bias = 1.0f;
                }
                else if (this.bias < -1.0f)
                {
                    this.bias = -1.0f;
                }
            }
        }

        public int BiasBase
        {
            get
            {
                return this.biasBase;
            }
            set
            {
                this.biasBase = value;
                if (this.biasBase > 1)
                {
                    this.biasBase = 1;
                }
                else if (this.biasBase < -1)
                {
                    this.biasBase = -1;
                }
            }
        }

        public virtual void Relink(MasterNode node)
        {
        }

        public virtual SerialMasterNode Serialize()
        {
            SerialMasterNode toSerial = new SerialMasterNode();
            toSerial.layerID = this.layerID;
            toSerial.index = this.index;
            toSerial.algorythmType = this.algorythmType;
            return toSerial;
        }


    }

    /// <summary>
    /// A node type for inputing and sensing.
    /// </summary>
    public class InputNode : MasterNode
    {
        private float input;

        public InputNode()
        {
            // Input nodes always sit in layer 0, and calculating layers count up from there.
            this.layerID = 0;
        }

        public float Input
        {
            set
            {
                // Clamps to [-1, 1] and copies the result into output at once, then clears this
                // field, so the value lives only in output; 3.2 becomes 1.
                input = value;
                if (input > 1.0f)
                {
                    input = 1.0f;
                }
                else if (input < -1.0f)
                {
                    input = -1.0f;
                }

                this.output = input;
                input = 0.0f;
            }
        }

        public override SerialMasterNode Serialize()
        {
            SerialInputNode toSerial = new SerialInputNode();
            toSerial.layerID = this.layerID;
            toSerial.index = this.index;

            return toSerial;
        }
    }

    /// <summary>
    /// A node that takes input from other nodes in the network, performs weight calculations, and inputs to the next layer.
    /// </summary>
    public class CalculatingNode : MasterNode
    {
        protected float learningRate;
        protected List<MasterNode> sourceNodes = new List<MasterNode>();
        protected List<float> sourceNodeBias = new List<float>();
        protected float feedback = 0.0f;

        public CalculatingNode(int layerDepth, float learningRate, NeuralAlgorythm algorythmType)
        {
            this.algorythmType = algorythmType;
            this.learningRate = learningRate;
            this.layerID = layerDepth;
        }

        /// <summary>
        /// Sums each source's activated Output times the weight at the same position in
        /// sourceNodeBias, then adds biasBase * bias. It reads whatever the sources hold at that
        /// moment, so they must update first for a fresh result. Example: sources 0.5 and -1 with
        /// weights 0.2 and 0.4, bias 1 and biasBase 1 give 0.1 - 0.4 + 1 = 0.7.
        /// </summary>
        public override void Update()
        {
            this.output = 0;
            for (int i = 0; i < sourceNodes.Count; i++)
            {
                this.output += (sourceNodes[i].Output * this.sourceNodeBias[i]);
            }

            this.output += this.biasBase * this.bias;
        }

        /// <summary>
        /// Adds the value to this node's total and passes the same value to every source,
        /// recursively; a node that feeds several others receives the sum of everything sent down
        /// through them.
        /// </summary>
        public override void SendFeedback(float feedback)
        {
            this.feedback += feedback;
            foreach (MasterNode node in this.sourceNodes)
            {
                node.SendFeedback(feedback);
            }
        }

        /// <summary>
        /// Moves bias by (feedback - bias * biasBase) * learningRate and each weight by (feedback -
        /// source output * weight) * learningRate, clamping both to [-1, 1]. Example: feedback 0.5,
        /// bias 1, biasBase 1 and rate 0.1 give bias 1 + (0.5 - 1) * 0.1 = 0.95.
        /// </summary>
        public override void CalculateFeedback()
        {
            float output = 0.0f;

            bias += ((this.feedback - (bias * biasBase)) * this.learningRate);

            if (this.bias > 1.0f)
            {
                this.bias = 1.0f;
            }
            else if (this.bias < -1.0f)
            {
                this.bias = -1.0f;
            }

            for (int i = 0; i < this.sourceNodes.Count; i++)
            {
                // This local output hides the field, so only the weights change here and the
                // node's own output stays as it was.
                output = this.feedback - (this.sourceNodes[i].Output * this.sourceNodeBias[i]);
                sourceNodeBias[i] += (output * learningRate);

                if (this.sourceNodeBias[i] > 1.0f)
                {
                    this.sourceNodeBias[i] = 1.0f;
                }
                else if (this.sourceNodeBias[i] < -1.0f)
                {
                    this.sourceNodeBias[i] = -1.0f;
                }
            }

            // Clearing the total lets the next round of SendFeedback start from zero; otherwise
            // feedback would keep adding up across passes.
            this.feedback = 0.0f;
        }

        /// <summary>
        /// Adds the source and its weight together, so the two lists stay paired by position.
        /// </summary>
        public void LinkToNode(MasterNode node, float bias)
        {
            this.sourceNodes.Add(node);
            this.sourceNodeBias.Add(bias);
        }

        /// <summary>
        /// Adds only the source, not a weight; after deserialization SourceNodeBias already holds
        /// the saved weights in the same order.
        /// </summary>
        public override void Relink(MasterNode node)
        {
            this.sourceNodes.Add(node);
        }

        public List<float> SourceNodeBias
        {
            get{ return sourceNodeBias; }
            set{ sourceNodeBias = value; }
        }

        public List<MasterNode> SourceNodes
        {
            get { return sourceNodes; }
            set { sourceNodes = value; }
        }

        /// <summary>
        /// Stores each source as its Index, so Index must equal that source's position in the node
        /// list for SerialNeuralNetwork to relink it; the weight list is assigned as the same list
        /// object.
        /// </summary>
        public override SerialMasterNode Serialize()
        {
            SerialCalculatingNode toSerial = new SerialCalculatingNode();
            toSerial.bias = this.bias;
            toSerial.biasBase = this.biasBase;
            toSerial.layerID = this.layerID;
            toSerial.learningRate = this.learningRate;
            toSerial.sourceNodeBias = this.sourceNodeBias;
            toSerial.index = this.index;
            toSerial.algorythmType = this.algorythmType;

            toSerial.sourceNodes = new List<int>();
            foreach (MasterNode node in this.sourceNodes)
            {
                toSerial.sourceNodes.Add(node.Index);
            }
            return toSerial;
        }
    }

    /// <summary>
    /// Acts as a CalculatingNode but as a higher output to allow for output
    /// channels to be queried.
    /// </summary>
    public class OutputNode : CalculatingNode
    {
        public OutputNode(int networkDepth, float learningRate, NeuralAlgorythm algorythmType)
            : base(networkDepth, learningRate, algorythmType)
        {
            // The base constructor sets layerID to networkDepth, and this then sets it to
            // networkDepth - 1, the last layer; depth 3 gives layer 2.
            this.layerID = networkDepth - 1;
        }

        public float Output
        {
            // Clamps the raw output to [-1, 1] and writes it back without any activation. This
            // getter is used only through an OutputNode reference; a MasterNode reference uses the
            // base getter.
            get
            {
                if (output > 1.0f)
                {
                    output = 1.0f;
                }
                else if (output < -1.0f)
                {
                    output = -1.0f;
                }
                return output;
            }
        }

        [XmlInclude(typeof(SerialOutputNode))]
        public override SerialMasterNode Serialize()
        {
            SerialOutputNode toSerial = new SerialOutputNode();
            toSerial.bias = this.bias;
            toSerial.biasBase = this.biasBase;
            toSerial.layerID = this.layerID;
            toSerial.learningRate = this.learningRate;
            toSerial.sourceNodeBias = this.sourceNodeBias;
            toSerial.index = this.index;
            toSerial.algorythmType = this.algorythmType;

            toSerial.sourceNodes = new List<int>();
            foreach (MasterNode node in this.sourceNodes)
            {
                toSerial.sourceNodes.Add(node.Index);
            }
            return toSerial;
        }
    }

    /// <summary>
    /// A wrapper class to simplify the giving of desired feedback values to an output channel.
    /// </summary>
    public class DesiredOutput
    {
        private float desiredValue;
        private string outputName;

        public float DesiredValue
        {
            get { return this.desiredValue; }
            set 
            { 
                // Targets are clamped to [-1, 1] in the same way as inputs.
                this.desiredValue = value;
                if (this.desiredValue > 1.0f)
                {
                    this.desiredValue = 1.0f;
                }
                else if (this.desiredValue < -1.0f)
                {
                    this.desiredValue = -1.0f;
                }
            }
        }

        public string OutputName
        {
            get { return this.outputName; }
            set { this.outputName = value; }
        }
    }
}
