// Stand-in for the LV2CSharp bridge, which shows a LabVIEW VI inside a Windows Forms panel.
// No LabVIEW runtime is run here: the VI is shown as a Label with the VI's file name, which,
// like an embedded VI window, stays a child of the panel it was shown in.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LV2CSharp
{
    /// <summary>
    /// One VI, shown in a panel.
    /// </summary>
    public class LV2CSharp
    {
        private Label viControl;

        /// <summary>
        /// Makes the control that stands for the VI, named by its file.
        /// </summary>
        public LV2CSharp(string viFilePath)
        {
            this.viControl = new Label { Text = Path.GetFileName(viFilePath), TextAlign = ContentAlignment.MiddleCenter };
        }

        /// <summary>
        /// Adds the VI's control to the panel.
        /// </summary>
        public void AddVI2Panel(Panel TabPanel)
        {
            TabPanel.Controls.Add(this.viControl);
        }

        /// <summary>
        /// Sizes the VI's control to the panel's client area, in front of the panel's other controls.
        /// </summary>
        public void ResizeControl(Panel TabPanel)
        {
            this.viControl.Parent = TabPanel;
            this.viControl.Bounds = TabPanel.ClientRectangle;
            this.viControl.BringToFront();
        }
    }
}
