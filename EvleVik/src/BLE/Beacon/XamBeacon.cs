namespace EvleVik.BLE.Beacon
{   
    /// <summary>
    /// Plain holder for one beacon sighting: its identifier, its major and minor numbers and its
    /// signal strength.
    /// </summary>
    public class XamBeacon
    {
        private string fnx;
        
        private ushort fny;
        
        private ushort fnz;
        
        private int foa;
        
        public XamBeacon()
        {
        }
        
        public virtual string Identifier
        {
            get
            {
                return this.fnx;
            }
            set
            {
                this.fnx = value;
            }
        }
        
        public virtual ushort Major
        {
            get
            {
                return this.fny;
            }
            set
            {
                this.fny = value;
            }
        }
        
        public virtual ushort Minor
        {
            get
            {
                return this.fnz;
            }
            set
            {
                this.fnz = value;
            }
        }

        public virtual int Rssi
        {
            get
            {
                return this.foa;
            }
            set
            {
                this.foa = value;
            }
        }
    }
}
