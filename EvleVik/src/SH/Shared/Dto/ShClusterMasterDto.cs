namespace SH.Shared.Dto
{
    public class ShClusterMasterDto
    {
        /// <summary>
        /// OrderIndex orders cluster masters; this class does not enforce uniqueness.
        /// </summary>
        public virtual int OrderIndex { get; set; }
        public virtual ShDeviceDto ClusterMaster { get; set; }
    }
}
