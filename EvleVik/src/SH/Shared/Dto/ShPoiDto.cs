using PropertyChanged;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SH.Shared.Dto
{
	public class ShPoiDto : INotifyPropertyChanged
	{
		public virtual event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Id only mirrors PoiId, so JSON skips it to avoid writing the same value twice.
		/// </summary>
		[JsonIgnore]
		public virtual int Id => PoiId;
		public virtual int PoiId { get; set; }
		public virtual int DeviceId { get; set; }
		public virtual decimal? Azimuth { get; set; }
		public virtual decimal? Distance { get; set; }
		public virtual ShDeviceDto Poi { get; set; }
	}
}
