namespace SH.Shared.Dto
{
    public class NotificationDto
    {
        /// <summary>
        /// NotificationId is an int with no default beyond zero.
        /// </summary>
        public virtual int NotificationId { get; set; }
        public virtual string Title { get; set; }
        public virtual string Text { get; set; }
    }
}
