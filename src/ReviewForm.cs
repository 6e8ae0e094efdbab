/*
 * Wraps the review panel in two hosts: a COM-visible user control for a task pane, and a
 * standalone window form. The task-pane host builds its panel empty and receives the Word
 * application and configuration later through BindContext. The form receives both in its
 * constructor and initializes its panel at once.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// The fixed GUID, ProgId and AutoDual interface let COM clients create this control by name
    /// and call its public members.
    /// </summary>
    [
        System.Runtime.InteropServices.Guid("E8B94A21-7C3D-4F18-9A5E-302020200031"),
        System.Runtime.InteropServices.ProgId("WordPRIRENIA0AddIn.TaskPaneHost"),
        System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
        System.Runtime.InteropServices.ComVisible(true)
    ]
    public class TaskPaneHost : UserControl
    {
        public ReviewControl InnerControl { get; private set; }

        /// <summary>
        /// COM creation requires this parameterless constructor, so context must arrive afterwards
        /// through BindContext.
        /// </summary>
        public TaskPaneHost()
        {
            InnerControl = new ReviewControl();
            this.Controls.Add(InnerControl);
        }

        public void BindContext(object wordApp, AddInConfig config)
        {
            InnerControl.InitializeContext(wordApp, config);
        }
    }

    /// <summary>
    /// Form modal/modeless phụ trợ. Panel chính dùng trong TaskPane là <see cref="ReviewControl"/>.
    /// </summary>
    public class ReviewForm : Form
    {
        public ReviewControl ControlPanel { get; private set; }

        public ReviewForm(object wordApp, AddInConfig config)
        {
            this.Text = "UniFormat – Kiểm tra & Rà soát (Nghị định 30/2020/NĐ-CP)";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimumSize = new System.Drawing.Size(460, 560);
            this.Size = new System.Drawing.Size(680, 640);
            this.Font = new System.Drawing.Font("Segoe UI", 9.5f);

            ControlPanel = new ReviewControl();
            this.Controls.Add(ControlPanel);
            // Initialization runs only after the panel is already parented to the form.
            ControlPanel.InitializeContext(wordApp, config);
        }

        public void RefreshAudit() => ControlPanel.RefreshAudit();
    }
}
