namespace SH.Shared.Dto
{
    public class ServiceReqDto
    {
        public enum ServiceApiDto
        {
            /// <summary>
            /// These numbers are the values sent for ServiceApi, so existing members must keep
            /// them.
            /// </summary>
            TCallHearResetPwd = 108,
            TCallHearChangePwd = 109,
            TCallHearEnablePwd = 110,
            TCallHearDisablePwd = 111
        }

        public virtual ServiceApiDto ServiceApi { get; set; }
        public virtual string DevIdentity { get; set; }
        public virtual string UserName { get; set; }
        /// <summary>
        /// ParamN and ParamS are optional arguments whose use depends on ServiceApi.
        /// </summary>
        public virtual int? ParamN { get; set; }
        public virtual string ParamS { get; set; }

    }
}
