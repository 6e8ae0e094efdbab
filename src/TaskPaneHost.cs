using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// COM-visible with a fixed Guid and ProgId so COM clients can create it by those identifiers;
    /// AutoDual exposes its public members, BindContext included, through a generated interface.
    /// </summary>
    [Guid("E8B94A21-7C3D-4F18-9A5E-302020200031"),
     ProgId("WordPRIRENIA0AddIn.TaskPaneHost"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class TaskPaneHost : UserControl
    {
        public ReviewControl InnerControl { get; private set; }
        public TaskPaneHost()
        {
            // The ReviewControl exists from construction but has no Word application or config
            // until BindContext runs.
            InnerControl = new ReviewControl();
            this.Controls.Add(InnerControl);
        }
        
        public void BindContext(object wordApp, AddInConfig config)
        {
            InnerControl.InitializeContext(wordApp, config);
        }
    }

    public class ReviewForm : Form
    {
        public ReviewControl ControlPanel { get; private set; }

        public ReviewForm(object wordApp, AddInConfig config)
        {
            this.Text = "Chuẩn hóa VB – Kiểm tra & Rà soát (Nghị định 30/2020/NĐ-CP)";
            StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new Size(460, 560);
            Size = new Size(680, 640);
            this.Font = new Font("Segoe UI", 9.5f);

            ControlPanel = new ReviewControl();
            this.Controls.Add(ControlPanel);

            // Unlike TaskPaneHost, the form binds context in its constructor, so a new form is
            // ready at once.
            ControlPanel.InitializeContext(wordApp, config);
        }

        public void RefreshAudit()
        {
            // Forwards to the panel bound in the constructor.
            ControlPanel.RefreshAudit();
        }
    }
}
