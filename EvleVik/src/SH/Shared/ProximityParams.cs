namespace SH.Shared
{
    /// <summary>
    /// Inputs for estimating distance from signal strength: transmit power and the propagation
    /// constant.
    /// </summary>
    public class ProximityParams
    {
        public virtual double TxPower { get; set; }
        public virtual double SignalPropagationConstant { get; set; }
    }
}
