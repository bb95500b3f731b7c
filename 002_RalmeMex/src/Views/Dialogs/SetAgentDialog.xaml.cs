/*
 * Edits an agent's display name, department and maximum chat count through properties that read
 * and write the controls directly, so LoadAgent simply assigns each one in turn. The primary
 * button validates the fields in order. On the first failure it shows a message, cancels the close
 * and, for the name and count, moves focus to the control that needs attention.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace RalmeMex.Views.Dialogs;

public sealed partial class SetAgentDialog : ContentDialog
{
    public string DisplayName { get => DisplayNameTextBox.Text; set => DisplayNameTextBox.Text = value; }
    public string Department
    {
        get => (DepartmentComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
        set
        {
            // Each item's Content text must match exactly, including case, and the first match is
            // selected.
            foreach (ComboBoxItem item in DepartmentComboBox.Items)
            {
                if (item.Content?.ToString() == value)
                {
                    DepartmentComboBox.SelectedItem = item;
                    return;
                }
            }
            // Custom department not in list — add it
            if (!string.IsNullOrWhiteSpace(value))
            {
                var custom = new ComboBoxItem { Content = value };
                DepartmentComboBox.Items.Add(custom);
                DepartmentComboBox.SelectedItem = custom;
            }
        }
    }
    /// <summary>
    /// The cast truncates toward zero, so a box value of 3.7 reads back as 3.
    /// </summary>
    public int MaxChats { get => (int)MaxChatsNumberBox.Value; set => MaxChatsNumberBox.Value = value; }

    public SetAgentDialog()
    {
        InitializeComponent();
        // Because the first department is preselected, the SelectedItem check passes unless the
        // selection is later cleared.
        DepartmentComboBox.SelectedIndex = 0;
    }

    public void LoadAgent(string displayName, string department, int maxChats)
    {
        DisplayName = displayName;
        Department = department;
        MaxChats = maxChats;
    }

    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ValidationInfoBar.IsOpen = false;

        if (string.IsNullOrWhiteSpace(DisplayNameTextBox.Text))
        {
            ValidationInfoBar.Message = "Display name is required.";
            ValidationInfoBar.IsOpen = true;
            args.Cancel = true;
            DisplayNameTextBox.Focus(FocusState.Programmatic);
            return;
        }

        if (DepartmentComboBox.SelectedItem == null)
        {
            ValidationInfoBar.Message = "Please select a department.";
            ValidationInfoBar.IsOpen = true;
            args.Cancel = true;
            return;
        }

        // NumberBox reports an empty entry as NaN, so this check catches a cleared box.
        if (double.IsNaN(MaxChatsNumberBox.Value))
        {
            ValidationInfoBar.Message = "Max chats is required.";
            ValidationInfoBar.IsOpen = true;
            args.Cancel = true;
            MaxChatsNumberBox.Focus(FocusState.Programmatic);
            return;
        }
    }
}
