/*
 * Starts the application through the Visual Basic application framework in single-instance mode. A
 * second launch creates no new window and instead brings the existing MainForm to the front.
 */
using System.Windows.Forms;

namespace ResusciAnneWirelessSkillReporter
{
    static class Program
    {
        [System.STAThread]
        static void Main(string[] args)
        {
            new SingleInstanceController().Run(args);
        }
    }

    public class SingleInstanceController : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        public SingleInstanceController()
        {
            // With IsSingleInstance set, later launches raise StartupNextInstance in the first
            // process instead of running on their own.
            this.IsSingleInstance = true;
            this.StartupNextInstance += this_StartupNextInstance;
        }

        void this_StartupNextInstance(object sender, Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
        {
            // bring the MainWindow to the front
            MainForm form = this.MainForm as MainForm;
            if (form != null)
                form.Activate();
        }

        /// <summary>
        /// Called by the base class only for the first instance.
        /// </summary>
        protected override void OnCreateMainForm()
        {
            this.MainForm = new MainForm();
        }
    }
}
