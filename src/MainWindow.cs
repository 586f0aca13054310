/*
 * Handles the geocoder window's events. It reads the chosen input path and output directory from
 * the controls and keeps the output choice in step with ConfigurationFile. It starts a BatchFile
 * run with two callbacks, one that moves the ProgressBatchFile bar and one that adds lines to a
 * rolling log of at most eight entries shown in MessageLog. StartProcess must store the bar in
 * progressBar before the run starts, because UpdateProgressBar writes only through that field.
 * Controls are looked up by the names given in the window markup.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace ConsoleCensusizer
{
    public class MainWindow : Window
    {
        private Button startProcessButton;
        private ProgressBar progressBar;
        private LinkedList<string> logBuffer = new LinkedList<string>();

        /// <summary>
        /// Fills the output box from ConfigurationFile when the window opens, matching the
        /// default-directory radio button that starts checked.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            startProcessButton = this.FindControl<Button>("StartProcess");

            TextBox outputPath = this.FindControl<TextBox>("OutputDirectoryPath");
            outputPath.Text = ConfigurationFile.OutputFileDirectory;
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
         }

        private async void StartProcess(object sender, RoutedEventArgs e)
        {
            DateTime systemTime = DateTime.Now;
            TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
            // The start line goes straight into MessageLog and not into logBuffer, so the first
            // AppendToMessageLog call rebuilds the text without it.
            string valueString = $"Batch file started processing at {systemTime}, {localTimeZone.DisplayName}";
            TextBlock messageLogRef = this.FindControl<TextBlock>("MessageLog");
            messageLogRef.Text = valueString;

            TextBox inputPath = this.FindControl<TextBox>("InputFilePath");
            // The run writes into the folder in the box, and Program.Main's finally reads the
            // temp-file choice.
            ConfigurationFile.OverrideOutputDirOption(this.FindControl<TextBox>("OutputDirectoryPath").Text);
            ConfigurationFile.OverrideTempFileDelete(this.FindControl<RadioButton>("TempFileYes").IsChecked == true);
            ToggleStartProcessButton(false);

            // Set before the callbacks are handed over, because UpdateProgressBar writes through
            // this field.
            progressBar = this.FindControl<ProgressBar>("ProgressBatchFile");

            BatchFile launchProcessing = new BatchFile();
            launchProcessing.BatchFileStart(inputPath.Text, UpdateProgressBar, AppendToMessageLog);
           
        }

        private void UpdateProgressBar(double value)
        {
            // Accepts 0 to 100 inclusive, for example 42.5; a value such as 101 or -1 throws
            // ArgumentOutOfRangeException and leaves the bar unchanged.
            if (value is >= 0 and <= 100)
            {
                progressBar.Value = value;
                // A run ends by reporting 100, which unlocks the Start button again.
                if (value == 100) ToggleStartProcessButton(true);
            }
            else throw new ArgumentOutOfRangeException();
        }

        private void AppendToMessageLog(string value)
        {
            logBuffer.AddLast(value);

            // Keeps only the newest eight lines: adding a ninth drops the oldest, so the count is
            // at most 8 after this step.
            if (logBuffer.Count > 8)
            {
                logBuffer.RemoveFirst();
            }
            
            TextBlock messageLogRef = this.FindControl<TextBlock>("MessageLog");
            var valueString = string.Empty;

            // Rebuilds the whole text on every call, one entry per line; entries A, B and C give
            // A, B and C each followed by a newline.
            foreach (var buffer in logBuffer)
            {
                valueString += buffer + "\n";
            }

            messageLogRef.Text = valueString;
        }

        private void ToggleStartProcessButton(bool value)
        {
            if (value == false)
            {
                this.FindControl<Button>("StartProcess").IsEnabled = false;
                this.FindControl<Button>("StartProcess").Content = "Processing...";
            }

            else if (value == true)
            {
                this.FindControl<Button>("StartProcess").IsEnabled = true;
                this.FindControl<Button>("StartProcess").Content = "Start Processing";
            }
        }
        
        private async void FindInputFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                AllowMultiple = false,
            };

            var fileStringTask = dialog.ShowAsync(this);

            await fileStringTask;

            // Result is empty when the dialog is cancelled; with AllowMultiple false, only the
            // first path is used.
            if (fileStringTask.IsCompletedSuccessfully && fileStringTask.Result?.Length > 0)
            {
                this.FindControl<TextBox>("InputFilePath").Text = fileStringTask.Result[0];
            }

        }

        private async void FindOutputDirectory(object sender, RoutedEventArgs e)
        {
            // Clears and enables the output box first, so a cancelled dialog leaves it empty and
            // open for typing.
            UserDefinedOutputDirectory(sender, e);

            OpenFolderDialog dialog = new OpenFolderDialog();
            var folderpathTask = dialog.ShowAsync(this);

            string folderPath = await folderpathTask;

            if (folderpathTask.IsCompletedSuccessfully && folderpathTask.Result != null)
            {
                this.FindControl<TextBox>("OutputDirectoryPath").Text = folderPath;
                
                // Stores the picked folder in ConfigurationFile and checks the manual radio button
                // so the radio buttons match the box.
                ConfigurationFile.OverrideOutputDirOption(folderPath);

                this.FindControl<RadioButton>("ManuallyEnterRadioButton").IsChecked = true;
            }

        }

        /// <summary>
        /// Locks the box and writes the default directory both to the box and to ConfigurationFile,
        /// so the two agree.
        /// </summary>
        private void UseDefaultOutputDirectory(object sender, RoutedEventArgs e)
        {
            this.FindControl<TextBox>("OutputDirectoryPath").IsEnabled = false;
            this.FindControl<TextBox>("OutputDirectoryPath").Text = ConfigurationFile.DefaultOutputDirectory();
            ConfigurationFile.OverrideOutputDirOption(ConfigurationFile.DefaultOutputDirectory());
        }

        private void UserDefinedOutputDirectory(object sender, RoutedEventArgs e)
        {
            this.FindControl<TextBox>("OutputDirectoryPath").Text = "";

            this.FindControl<TextBox>("OutputDirectoryPath").IsEnabled = true;
        }
        
        /// <summary>
        /// Copies whatever the output box holds now, which is an empty string after a manual choice
        /// cleared it.
        /// </summary>
        private async void CopyOutputDirToClipboard(object sender, RoutedEventArgs e)
        {
            string directoryString = this.FindControl<TextBox>("OutputDirectoryPath").Text;
            await Clipboard.SetTextAsync(directoryString);
        }
    }
}
