/*
 * Builds a fixed-size info box in its constructor. It holds a label with the product name, the
 * executing assembly's major and minor version and a hint to open a C# or VB document, plus one
 * Close button. An exception while building is logged, which can leave a partly built form.
 * Showing the form is left to the caller.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SyvoRix.VELSAZA.Common;

namespace SyvoRix.VELSAZA.CodeMap
{
    #region FInfo
    /// <summary>
    /// About / info box, shown when no code document is active.
    /// </summary>
    public class FInfo : Form
    {
        //=========================================================================================
        public FInfo()
        //=========================================================================================
        {
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                Text = "VelsaZa Code Map";
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = MaximizeBox = ShowInTaskbar = false;
                ClientSize = new Size(360, 110);

                Label lblInfo = new Label
                {
                    Location = new Point(12, 12),
                    Size = new Size(336, 60),
                    Text = string.Format("VelsaZa Code Map, version {0}.{1}\r\n\r\nThe code map is shown for C# and VB documents: open one to see it.", version.Major, version.Minor)
                };
                Button btnClose = new Button { Text = "Close", Location = new Point(273, 78), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
                Controls.AddRange(new Control[] { lblInfo, btnClose });
                // One button serves as both accept and cancel button, so Enter and Escape both
                // close the box.
                AcceptButton = CancelButton = btnClose;
            }
            catch (Exception e)
            {
                Xout.LogExc(e);
            }
        }
    }
    #endregion
}
