using System;

namespace EvleVik.Services.Common
{
    public class ServiceReq
    {
        public virtual int? Id { get; set; } = null;

        public virtual Guid Guid { get; set; } = Guid.Empty;

        public virtual DateTime DateTime { get; set; } = DateTime.Now;

        public virtual object Tag { get; set; } = null;

        public virtual void Initialize()
        {
            Id = null;

            Guid = Guid.Empty;

            DateTime = DateTime.Now;

            Tag = null;
        }

        /// <summary>
        /// Empty means no Id and an all-zero Guid; DateTime and Tag are ignored, so a request with
        /// only a Tag still counts as empty.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return !Id.HasValue && Guid == Guid.Empty;
        }
    }
}
