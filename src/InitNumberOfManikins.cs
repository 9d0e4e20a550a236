using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ManikinCommunication;

namespace ResusciAnneWirelessSkillReporter
{
    /// <summary>
    /// A row for each connected manikin: its type and variant, ticked while it is in use on the
    /// floor, and a text box for the name the user gives it.
    /// </summary>
    public partial class InitNumberOfManikins : Form
    {
        private readonly IManikinCommunicationWrapper manikinManager;
        private readonly List<CheckBox> activeCheckBoxes = new List<CheckBox>();
        private readonly List<TextBox> nameTextBoxes = new List<TextBox>();

        public InitNumberOfManikins(IManikinCommunicationWrapper manikinManager)
        {
            InitializeComponent();
            this.manikinManager = manikinManager;

            for (int id = 0; id < manikinManager.GetNumberOfManikinsConnected(); id++)
            {
                ManikinInfo info = manikinManager.GetManikinInfo(id);
                CheckBox activeCheckBox = new CheckBox { Name = "activeCheckBox" + id, Text = info.manikinType + " " + info.manikinVariant, AutoCheck = false, AutoSize = true };
                TextBox nameTextBox = new TextBox { Name = "nameTextBox" + id, Text = info.manikinUserDefinedName, Width = 200 };
                manikinsPanel.Controls.Add(activeCheckBox, 0, id);
                manikinsPanel.Controls.Add(nameTextBox, 1, id);
                activeCheckBoxes.Add(activeCheckBox);
                nameTextBoxes.Add(nameTextBox);
            }
        }

        // Called while the dialog is open, when that manikin is compressed or ventilated.
        public void AddActiveManikinId(int id)
        {
            activeCheckBoxes[id].Checked = true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            for (int id = 0; id < nameTextBoxes.Count; id++)
            {
                manikinManager.GetManikinInfo(id).manikinUserDefinedName = nameTextBoxes[id].Text;
            }
        }
    }
}
