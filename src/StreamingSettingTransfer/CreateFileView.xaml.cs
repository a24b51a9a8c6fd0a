/*
 * Window that reports the result of writing an output file. The constructor picks the title and
 * message from the success flag. Only the success text names outFilePath; the failure text never
 * uses it.
 */
using System.Windows;

namespace StreamingSetterTransfer
{
    public partial class CreateFileView : Window
    {
        public CreateFileView(bool fileCreateResult, string outFilePath)
        {
            InitializeComponent();
            if (fileCreateResult)
            {
                this.Title = "Create File completed";
                this.message.Text = "Create File to \"" + outFilePath + "\" is completed.";
            }
            else
            {
                this.Title = "Create File failed";
                this.message.Text = "Create File is failed. Please Check Output Device.";
            }
        }
    }
}
