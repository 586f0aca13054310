/*
 * Drives the program's Avalonia window on the headless platform, clicking controls and reading
 * their state. One App and its desktop lifetime are built lazily on a background thread, which
 * then runs the dispatcher loop for the rest of the test run. Every read or write of a control
 * goes through OnWindow, which queues the work on that dispatcher and returns a task. The last
 * test also runs a whole batch job from the window and polls until its Start button comes back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    [Collection("Geocoder")]
    public class WindowTests
    {
        /// <summary>
        /// The program's App with the desktop lifetime that Program.Main gives it, on the headless
        /// platform, its dispatcher running on a thread of its own.
        /// </summary>
        private static readonly Lazy<ClassicDesktopStyleApplicationLifetime> desktop = new Lazy<ClassicDesktopStyleApplicationLifetime>(() =>
        {
            // The lifetime is handed over once setup has finished on the UI thread; Result blocks
            // the first caller until then.
            var started = new TaskCompletionSource<ClassicDesktopStyleApplicationLifetime>();
            new Thread(() =>
            {
                var lifetime = new ClassicDesktopStyleApplicationLifetime();
                AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).SetupWithLifetime(lifetime);
                started.SetResult(lifetime);
                // MainLoop does not return on its own; IsBackground lets the test process exit
                // anyway.
                Dispatcher.UIThread.MainLoop(CancellationToken.None);
            }) { IsBackground = true }.Start();
            return started.Task.Result;
        });

        /// <summary>
        /// Controls may only be touched on the UI thread, so tests reach them through here. An
        /// async action comes back as a task of a task, hence Unwrap in the clipboard test.
        /// </summary>
        private static Task<T> OnWindow<T>(Func<T> action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

        /// <summary>Each test opens the window that the App makes at start.</summary>
        private static Task<Window> StartWindow()
        {
            var lifetime = desktop.Value;
            return OnWindow(() =>
            {
                // The App's start step is run again so that it sets up MainWindow, which is then
                // shown and handed to the test.
                Application.Current.OnFrameworkInitializationCompleted();
                lifetime.MainWindow.Show();
                return lifetime.MainWindow;
            });
        }

        /// <summary>
        /// Raising ClickEvent runs the Click handlers only, without the control's own click
        /// handling, so the last test sets IsChecked itself before clicking.
        /// </summary>
        private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        [Fact]
        public async Task StartOpensTheWindowWithTheConfiguredOutputDirectory()
        {
            var window = await StartWindow();

            var (title, box) = await OnWindow(() => (window.Title, window.FindControl<TextBox>("OutputDirectoryPath").Text));
            Assert.Equal("Contoso Agency Student Address Geocoder", title);
            Assert.Equal(ConfigurationFile.OutputFileDirectory, box);
        }

        [Fact]
        public async Task DefaultRadioLocksTheBoxAndPutsTheDefaultBackAndCopyPutsTheBoxOnTheClipboard()
        {
            var window = await StartWindow();

            var (enabled, box, copied) = await OnWindow(async () =>
            {
                var output = window.FindControl<TextBox>("OutputDirectoryPath");
                Click(window.FindControl<RadioButton>("ManuallyEnterRadioButton"));
                output.Text = "/somewhere/else";
                // Going back to the default radio must both lock the box and put
                // ConfigurationFile.OutputFileDirectory back over the typed text.
                Click(window.FindControl<RadioButton>("UseDefaultRadioButton"));
                Click(window.FindControl<Button>("CopyOutputDirectory"));
                return (output.IsEnabled, output.Text, await window.Clipboard.TryGetTextAsync());
            }).Unwrap();

            Assert.False(enabled);
            Assert.Equal(ConfigurationFile.OutputFileDirectory, box);
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "TorreRix"), box);
            Assert.Equal(box, copied);
        }

        [Fact]
        public async Task StartWritesIntoTheTypedFolderKeepsTempFilesAndLocksTheButtonDuringTheRun()
        {
            // The geocoder and Messenger's client are started before the window runs a job,
            // because the client may be set up only once.
            Geocoder.Ready();
            var window = await StartWindow();
            string input = Geocoder.InputFile();
            string folder = Path.Combine(Geocoder.NewFolder(), "typed");

            var (lockedEnabled, lockedContent, clearedBox) = await OnWindow(() =>
            {
                window.FindControl<TextBox>("InputFilePath").Text = input;
                var manual = window.FindControl<RadioButton>("ManuallyEnterRadioButton");
                manual.IsChecked = true;
                Click(manual);
                var box = window.FindControl<TextBox>("OutputDirectoryPath");
                // Switching to manual entry should unlock and clear the box. A box that is still
                // locked records a text that fails the check below.
                string cleared = box.IsEnabled ? box.Text : "box still locked";
                box.Text = folder;
                // Choosing No here should leave ConfigurationFile.DeleteTempFile false after the
                // run.
                window.FindControl<RadioButton>("TempFileNo").IsChecked = true;
                var start = window.FindControl<Button>("StartProcess");
                Click(start);
                return (start.IsEnabled, start.Content, cleared);
            });

            Assert.Equal("", clearedBox);
            Assert.False(lockedEnabled);
            Assert.Equal("Processing...", lockedContent);
            // The button stays disabled while the job runs. It is polled every 100 ms for up to
            // 600 tries, one minute, until it is enabled again.
            for (int wait = 0; wait < 600 && !await OnWindow(() => window.FindControl<Button>("StartProcess").IsEnabled); wait++)
            {
                await Task.Delay(100);
            }
            var (enabled, bar, log) = await OnWindow(() => (window.FindControl<Button>("StartProcess").IsEnabled,
                window.FindControl<ProgressBar>("ProgressBatchFile").Value, window.FindControl<TextBlock>("MessageLog").Text));
            Assert.True(enabled);
            Assert.Equal(100, bar);
            // The message log receives the summary text, with the same three converted records as
            // in the batch tests.
            Assert.Contains("Records successfully converted:  3", log);
            Assert.False(ConfigurationFile.DeleteTempFile);
            Assert.True(File.Exists(Path.Combine(folder, "Errors.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "ErrorsSummary.txt")));
            Assert.Equal("245100401001008", Geocoder.Results(folder).First().block);
        }
    }
}
