/*
 * Stages of saving an email and its attachments, numbered zero to three.
 */
namespace NorteNor.TelretorApi
{
    public enum CurrentAction
    {
        AddingEmail = 0,
        StartUploadingAttachment = 1,
        UploadingAttachmentProgress = 2,
        Finish = 3,
    }
}
