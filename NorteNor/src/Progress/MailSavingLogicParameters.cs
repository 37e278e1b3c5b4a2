using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using NorteNor.Bo;

namespace NorteNor.Progress
{
    /// <summary>
    /// The data shared between the UI thread and the upload worker: where to report progress,
    /// which mails to save, to which project and with which note.
    /// </summary>
    public class MailSavingLogicParameters
    {
        public MailSavingLogicParameters(IProgressRepresenter progressRepresenter, List<MailItem> mailItems, Project selectedProject, string notes)
        {
            ProgressRepresenter = progressRepresenter;
            MailItems = mailItems;
            SelectedProject = selectedProject;
            Notes = notes;
        }

        public IProgressRepresenter ProgressRepresenter { get; private set; }

        public List<MailItem> MailItems { get; private set; }

        public Project SelectedProject { get; private set; }

        public string Notes { get; private set; }
    }
}
