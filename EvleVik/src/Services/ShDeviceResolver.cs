using System.Collections.Generic;

using EvleVik.Services.Common;
using SH.Shared.Dto;

namespace EvleVik.Services {
	/// <summary>
	/// Holds an identifier with its resolved devices; ServiceReq starts as a new instance, never
	/// null.
	/// </summary>
	public class ShDeviceResolver
	{
		public virtual string Identifier { get; set; }
		public virtual List<ShDeviceDto> Devices { get; set; }
		public virtual ServiceReq ServiceReq { get; set; } = new ServiceReq();
	}
}
