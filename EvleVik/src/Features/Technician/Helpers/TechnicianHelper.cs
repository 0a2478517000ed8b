using System;

namespace EvleVik.Features.Technician.Helpers
{
    public class TechnicianSession
    {
        public static TechnicianSession Factory(string deviceIdentifier)
        {
            // Takes the name from Account.Instance when called, so a session built before sign-in
            // or after an account switch keeps whatever name was current then.
            return new TechnicianSession()
            {
                TechnicianUserName = Models.Account.Instance.FullName,
                DeviceIdentifier = deviceIdentifier
            };
        }

        public virtual string TechnicianUserName { get; set; }
        public virtual string DeviceIdentifier { get; set; }
    }

    public class UnauthorizedException : Exception
    {
        /// <summary>
        /// Always uses the fixed message "Unauthorized Access".
        /// </summary>
        public UnauthorizedException() : base("Unauthorized Access") { }
    }
}
