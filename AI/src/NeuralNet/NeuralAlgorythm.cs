namespace AI.NeuralNet
{
    /// <summary>
    /// Names as they stand; this enum defines no behaviour for them.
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
