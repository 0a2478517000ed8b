using System;
using System.Collections;
using System.ComponentModel;

namespace EvleVik.Features.LightRail.Models
{
    /// <summary>
    /// Decodes one status byte into flags; bit 7 is kept only inside StatusCode.
    /// </summary>
    public class Sh300Status : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual byte? StatusCode { get; private set; }
        public virtual bool? IsConnected { get; private set; }
        public virtual bool? IsInternalRequested { get; private set; }
        public virtual bool? IsExternalRequested { get; private set; }
        public virtual bool? IsInternalPlaying { get; private set; }
        public virtual bool? IsExternalPlaying { get; private set; }
        public virtual bool? IsSystemPaPlaying { get; private set; }
        public virtual bool? IsDoorSideEnabled { get; private set; }

        public virtual void SetNull()
        {
            StatusCode = null;
            IsConnected = null;
            IsInternalRequested = null;
            IsExternalRequested = null;
            IsInternalPlaying = null;
            IsExternalPlaying = null;
            IsSystemPaPlaying = null;
            IsDoorSideEnabled = null;
        }
        
        /// <summary>
        /// The status result is not checked by Sh300AdvertisementData, which still returns true.
        /// </summary>
        public virtual bool TrySet(byte serviceData)
        {
            try
            {
                // The raw byte is kept alongside the flags, so 0x09 stays 9 with IsConnected and
                // IsInternalPlaying true.
                StatusCode = serviceData;
                var bits = new BitArray(new[] { serviceData });
                // Bit 0 is the least significant bit of the byte.
                IsConnected = bits[0];
                IsInternalRequested = bits[1];
                IsExternalRequested = bits[2];
                IsInternalPlaying = bits[3];
                IsExternalPlaying = bits[4];
                IsSystemPaPlaying = bits[5];
                IsDoorSideEnabled = bits[6];
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                SetNull();
                return false;
            }
        }
    }
}
