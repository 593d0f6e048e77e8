namespace AI.NeuralNet
{
    /// <summary>
    /// The activation a node applies when its Output is read; MasterNode.Output defines each.
    /// </summary>
    public enum NeuralAlgorythm
    {
        LinearCapped,
        Cubic,
        Hyperbolic,
        Microfied,
        MicroLogistic,
        Logistic,
        LinearUncapped,
    }
}
