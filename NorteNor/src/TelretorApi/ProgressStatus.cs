namespace NorteNor.TelretorApi
{
    /// <summary>
    /// What the upload worker reports to the progress display: the stage, which mail of how many
    /// and its subject, the attachment's name and the upload's percent.
    /// </summary>
    public class ProgressStatus
    {
        public ProgressStatus(CurrentAction action, int mailNumber, int mailCount, string subject, string attachmentName, int percent)
        {
            Action = action;
            MailNumber = mailNumber;
            MailCount = mailCount;
            Subject = subject;
            AttachmentName = attachmentName;
            Percent = percent;
        }

        public CurrentAction Action { get; private set; }

        /// <summary>
        /// 1-based.
        /// </summary>
        public int MailNumber { get; private set; }

        public int MailCount { get; private set; }

        public string Subject { get; private set; }

        public string AttachmentName { get; private set; }

        public int Percent { get; private set; }
    }
}
