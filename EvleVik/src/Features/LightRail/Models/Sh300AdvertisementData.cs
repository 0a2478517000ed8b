using System;
using System.Buffers.Binary;
using System.Collections;
using System.ComponentModel;

namespace EvleVik.Features.LightRail.Models
{
    public class Sh300AdvertisementData : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual byte? ProtocolVersion { get; private set; }

        public virtual Sh300Status Sh300Status { get; set; } = new Sh300Status();

        public virtual byte? LineId { get; private set; }

        public virtual byte? Direction { get; private set; }

        public virtual byte? CarId { get; private set; }

        public virtual byte? DoorId { get; private set; }

        public virtual bool? Accessibility1 { get; private set; }

        public virtual bool? Accessibility2 { get; private set; }

        public virtual byte? TimeToStop { get; private set; }

        public virtual uint? NextStopId { get; private set; }

        public virtual void SetNull()
        {
            ProtocolVersion = null;
            Sh300Status.SetNull();
            LineId = null;
            Direction = null;
            CarId = null;
            Accessibility1 = null;
            Accessibility2 = null;
            DoorId = null;
            TimeToStop = null;
            NextStopId = null;
        }

        /// <summary>
        /// Reads a fixed 16-byte layout; bytes past index 15 are ignored. Any rejected input clears
        /// every field, so stale values never sit beside a false result.
        /// </summary>
        public virtual bool TrySet(byte[] serviceData)
        {
            if (serviceData == null || serviceData.Length < 16)
            {
                SetNull();
                return false;
            }

            // The first two bytes must be 0x0f then 0x18, or the packet is treated as not ours.
            if (serviceData[0] != 0x0f || serviceData[1] != 0x18)
            {
                SetNull();
                return false;
            }

            try
            {
                // Bytes 2 and 3 are read and discarded; they carry nothing this model keeps.
                _ = serviceData[2];
                _ = serviceData[3];
                ProtocolVersion = serviceData[4];
                Sh300Status.TrySet(serviceData[5]);
                LineId = serviceData[6];
                Direction = serviceData[7];
                CarId = serviceData[8];
                // BitArray numbers bits from the least significant, so 0x02 gives Accessibility1
                // false and Accessibility2 true.
                var bits = new BitArray(new[] { serviceData[9] });
                Accessibility1 = bits[0];
                Accessibility2 = bits[1];
                DoorId = serviceData[10];
                TimeToStop = serviceData[11];
                // Bytes 12 to 15, low byte first: 01 00 00 00 gives stop 1.
                NextStopId = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(serviceData, 12, 4));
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
