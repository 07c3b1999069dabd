/*
 * Shows a popup that reports whether exporting runs succeeded. The constructor picks a summary and
 * a hint for the platform, and the popup closes itself when the OK button is clicked. The pressed
 * and released handlers give buttons a gray feedback while held.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Race2 {
    
    public partial class ExportResultPopup : global::Rg.Plugins.Popup.Pages.PopupPage {

        /// <summary>
        /// osVersion must not be null, because Equals is called on it. Only the exact string
        /// "Android" selects the Android texts; any other value gets the iOS texts.
        /// </summary>
        public ExportResultPopup(string osVersion, bool success, string filename = null, string path = null)
        {
            // InitializeComponent must run first so that ResultSummary and Hint exist before their
            // Text is set.
            this.InitializeComponent();
            string success_text = "Runs sucessfully exported!";
            string failed_text = "Exporting runs failed.";
            // The string is built here even on failure, so a null filename gives empty
            // parentheses, but this text is used only when filename is set.
            string sucess_message_iOS_file_text = $"Please use the Files app and go to \"On My iPhone\" and then \"GPS Race Timer\" to get the backup file ({filename}) and store it at a save location.";
            string sucess_message_iOS_folder_text = "Please use the Files app and go to \"On My iPhone\" and then \"Race Timer\" to get the backup file and store it at a save location.";
            string failed_message_iOS_text = "The export requires iOS 14. Please check if this or a higher version is installed on your phone.";
            string sucess_message_Android_file_text = $"Please connect your mobile phone to your computer (for file transfer) and go to \"{path}\" to get the backup file ({filename}) and store it at a save location.";
            string sucess_message_Android_folder_text = "Please connect your mobile phone to your computer (for file transfer) and go to the GPS Race Timer folder to get the backup file and store it at a save location.";
            string failed_message_Android_text = "Please check if GPS Race Timer has the permission to access the storage of your mobile phone.";
            if (success == true)
            {
                ResultSummary.Text = success_text;
                if(osVersion.Equals("Android")) {
                    // Android needs both filename and path for the detailed hint; for example, a
                    // filename with a null path falls back to the generic folder hint.
                    if(filename != null && path != null)
                    {
                        Hint.Text = sucess_message_Android_file_text;
                    }
                    else
                    {
                        Hint.Text = sucess_message_Android_folder_text;
                    }
                }
                else {
                    // iOS checks only filename, because its text does not include path.
                    if(filename != null) 
                    {
                        Hint.Text = sucess_message_iOS_file_text;
                    }
                    else
                    {
                        Hint.Text = sucess_message_iOS_folder_text;
                    }
                }
            }
            else
            {
                ResultSummary.Text = failed_text;
                if(osVersion.Equals("Android")) {
                    Hint.Text = failed_message_Android_text;
                }
                else
                {
                    Hint.Text = failed_message_iOS_text;
                }
                    
            }
        }

        /// <summary>
        /// Closes the popup only when the sender is ButtonOK; clicks from any other button do
        /// nothing.
        /// </summary>
        private async void OnClicked(object s, System.EventArgs e)
        {
            Button btn = (Button)s;
            if (btn == ButtonOK)
                await Navigation.PopPopupAsync();
        }

        private void OnPressed(object s, System.EventArgs e)
        {
            Button btn = (Button)s;
            btn.BackgroundColor = Color.Gray;
            btn.TextColor = Color.Black;
        }
        /// <summary>
        /// Sets LightGray rather than restoring whatever color the button had before it was
        /// pressed.
        /// </summary>
        private void OnReleased(object s, System.EventArgs e)
        {
            Button btn = (Button)s;
            btn.BackgroundColor = Color.LightGray;
            btn.TextColor = Color.Black;
        }
    }
}
