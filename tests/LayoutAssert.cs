using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WordPRIRENIA0AddIn.Tests
{
    // Checks a shown window: every visible control lies inside its parent and under no sibling.
    static class LayoutAssert
    {
        // Shows a dialog as built, then checks it.
        public static void Shown(Form form)
        {
            form.Show();
            Application.DoEvents();
            InsideAndUncovered(form);
        }

        public static void InsideAndUncovered(Control window)
        {
            var faults = new List<string>();
            Collect(window, faults);
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        static void Collect(Control parent, List<string> faults)
        {
            var kids = parent.Controls.Cast<Control>().Where(c => c.Visible && c.Width > 0 && c.Height > 0).ToList();
            bool scrolls = parent is ScrollableControl && ((ScrollableControl)parent).AutoScroll;
            for (int i = 0; i < kids.Count; i++)
            {
                Control c = kids[i];
                if (!scrolls && !parent.ClientRectangle.Contains(c.Bounds))
                    faults.Add(Describe(c) + " lies outside " + Describe(parent) + " " + parent.ClientRectangle);
                // Lower indexes are higher in the z-order.
                for (int j = 0; j < i; j++)
                    if (kids[j].Bounds.IntersectsWith(c.Bounds)) faults.Add(Describe(c) + " is covered by " + Describe(kids[j]));
                // An up-down box's own text field and spinner overlap by design.
                if (!(c is UpDownBase)) Collect(c, faults);
            }
        }

        static string Describe(Control c)
        {
            return c.GetType().Name + " '" + c.Text + "' " + c.Bounds;
        }
    }
}
