using System.Windows.Forms;
using ManikinCommunication;

namespace ResusciAnneWirelessSkillReporter
{
    /// <summary>
    /// Lists the connected manikins and asks whether to identify and name them before the session.
    /// </summary>
    public partial class SelectManikinTypes : Form
    {
        public SelectManikinTypes(IManikinCommunicationWrapper manikinManager)
        {
            InitializeComponent();

            for (int id = 0; id < manikinManager.GetNumberOfManikinsConnected(); id++)
            {
                ManikinInfo info = manikinManager.GetManikinInfo(id);
                manikinsListBox.Items.Add(info.manikinType + " " + info.manikinVariant);
            }
        }

        public bool UseManikins
        {
            get { return useManikinsCheckBox.Checked; }
        }
    }
}
