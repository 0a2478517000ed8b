namespace EvleVik.Services.Common
{
    public class ServiceResponse<T>
    {
        /// <summary>
        /// Defaults to a fresh request, so ServiceReq is non-null unless set to null.
        /// </summary>
        public virtual ServiceReq ServiceReq { get; set; } = new ServiceReq();

        public virtual T Result { get; set; } = default(T);
    }
}
