/*
 * Handles attaching a file picked from disk, attaching an image pasted into the composer, and
 * confirming deletion of the selected department on the server. Both attachment paths end the same
 * way: they store a file path in the view model's draft path and then call its attach method, so
 * the path must be set before that call. Errors are caught, logged and shown in an info dialog
 * instead of escaping these async void handlers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3;

public sealed partial class ClassicMainWindow : Window
{
    private sealed partial record VisitorColumn;

    private async void AttachFileButton_Click(object sender, RoutedEventArgs e)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.Downloads };
        picker.FileTypeFilter.Add("*");
        // A desktop WinUI picker must be tied to the window handle before it is shown, or opening
        // it fails.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

        StorageFile? file;
        try
        {
            file = await picker.PickSingleFileAsync();
        }
        catch (Exception ex)
        {
            Diagnostics.Log("Attach-file picker failed: " + ex);
            await ShowInfoDialogAsync("Attach file", "Could not open the file picker: " + ex.Message);
            return;
        }

        // A null result means the user cancelled, so nothing is attached.
        if (file == null)
        {
            return;
        }

        ViewModel.AttachmentPathDraft = file.Path;
        ViewModel.AttachDraftFile();
    }

    private async void ComposerTextBox_Paste(object sender, TextControlPasteEventArgs e)
    {
        DataPackageView content;
        try
        {
            content = Clipboard.GetContent();
            // Returning here leaves Handled false, so the text box performs its normal text paste
            // for non-bitmap content.
            if (!content.Contains(StandardDataFormats.Bitmap))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Log("Composer paste clipboard read failed: " + ex);
            return;
        }

        // Set before the first await so the text box sees the paste as handled and does not also
        // insert clipboard text.
        e.Handled = true;
        try
        {
            var bitmapReference = await content.GetBitmapAsync();
            using (var stream = await bitmapReference.OpenReadAsync())
            {
                var decoder = await BitmapDecoder.CreateAsync(stream);
                var bitmap = await decoder.GetSoftwareBitmapAsync();
                // The name carries the local time to the second, so pastes in different seconds
                // get separate files in the temp folder.
                var path = Path.Combine(Path.GetTempPath(), $"mlc-paste-{DateTime.Now:yyyyMMdd-HHmmss}.png");

                using (var png = new InMemoryRandomAccessStream())
                {
                    // The clipboard bitmap is decoded and re-encoded so the file on disk is always
                    // a PNG, whatever format was copied.
                    var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, png);
                    encoder.SetSoftwareBitmap(bitmap);
                    await encoder.FlushAsync();
                    // Encoding leaves the position at the end, so the stream is rewound before its
                    // whole length is read into the byte array.
                    png.Seek(0);
                    var bytes = new byte[png.Size];
                    await png.ReadAsync(bytes.AsBuffer(), (uint)png.Size, InputStreamOptions.None);
                    await File.WriteAllBytesAsync(path, bytes);
                }

                ViewModel.AttachmentPathDraft = path;
                ViewModel.AttachDraftFile();
            }
        }
        catch (Exception ex)
        {
            Diagnostics.Log("Paste-image upload failed: " + ex);
            await ShowInfoDialogAsync("Paste image", "Could not send the pasted image: " + ex.Message);
        }
    }

    private async void DeleteDepartmentButton_Click(object sender, RoutedEventArgs e)
    {
        var department = SelectedTreeDepartment;
        if (department == null)
        {
            await ShowInfoDialogAsync("Delete Department", "Select a department first.");
            return;
        }

        // Cancel is the default button, so pressing Enter does not delete.
        var dialog = new ContentDialog
        {
            Title = "Delete Department",
            Content = new TextBlock
            {
                Text = "Delete department \"" + department + "\" on the server?",
                TextWrapping = TextWrapping.WrapWholeWords,
            },
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = _rootGrid.XamlRoot,
        };

        // The delete runs only after Delete is chosen; a false result is reported as the desk not
        // being connected.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && !ViewModel.AdminDeleteDepartment(department))
        {
            await ShowInfoDialogAsync("Delete Department", "The desk is not connected.");
        }
    }
}
