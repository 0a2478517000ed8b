namespace SH.Shared.Dto
{
    public class ShActionResult
    {
        /// <summary>
        /// ErrorMessage is set independently of Status; nothing here keeps them consistent.
        /// </summary>
        public virtual bool Status { get; set; }
        public virtual string ErrorMessage { get; set; }

    }
}
