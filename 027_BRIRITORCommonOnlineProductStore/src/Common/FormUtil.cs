/*
 * Checks that a WinForms text box or combo box holds text before a form goes on. When it is empty,
 * each overload shows a message naming the field, focuses the control and returns true, so callers
 * stop on true.
 */
using System.Windows.Forms;

namespace BRIRITOR.Common.OnlineProductStore.Common
{
    public static class FormUtil
    {
        public static bool CheckEmptyControl(TextBox control, string controlName)
        {
            // Only null or "" counts as empty, so a field holding just " " passes.
            if (string.IsNullOrEmpty(control.Text))
            {
                MessageBox.Show(string.Format("'{0}' field cannot be left empty!", controlName));
                // Show is modal, so focus moves only after the user closes the message.
                control.Focus();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same check, but the message box is shown over the given owner window.
        /// </summary>
        public static bool CheckEmptyControl(IWin32Window owner, TextBox control, string controlName)
        {
            if (string.IsNullOrEmpty(control.Text))
            {
                MessageBox.Show(owner, string.Format("'{0}' field cannot be left empty!", controlName));
                control.Focus();
                return true;
            }

            return false;
        }

        public static bool CheckEmptyControl(ComboBox control, string controlName)
        {
            // Text is read rather than SelectedItem, so typed text that matches no list item
            // counts as filled.
            if (string.IsNullOrEmpty(control.Text))
            {
                MessageBox.Show(string.Format("'{0}' field cannot be left empty!", controlName));
                control.Focus();
                return true;
            }

            return false;
        }

        public static bool CheckEmptyControl(IWin32Window owner, ComboBox control, string controlName)
        {
            if (string.IsNullOrEmpty(control.Text))
            {
                MessageBox.Show(owner, string.Format("'{0}' field cannot be left empty!", controlName));
                control.Focus();
                return true;
            }

            return false;
        }
    }
}
