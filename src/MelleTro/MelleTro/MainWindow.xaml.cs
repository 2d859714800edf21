/*
 * Runs one patching pass when the window loads and again on each recheck, and shows that pass's
 * state in the status line, the two progress bars and the server and event widgets. On Loaded, the
 * server-info fetch starts and is left running while RunPatchAsync does its work. RunPatchAsync
 * runs Patcher.Run on a thread-pool thread and gets log lines and PatchProgress reports through
 * Progress<T> objects. Status and progress are kept as state (a text factory, shownProgress,
 * shownPhase, shownPercent), so ShowLanguage can redraw them in a newly chosen language. The
 * patching flag keeps ShowUnexpectedError from overwriting the status that RunPatchAsync is about
 * to set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace MelleTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Total width shared by the status text and the retry button; ShowStatus gives the text
        /// whatever width the button leaves.
        /// </summary>
        private const double StatusLineWidth = 590;
        private const double BytesPerKilobyte = 1024;
        private const double BytesPerMegabyte = 1024 * 1024;
        /// <summary>
        /// Computed in int arithmetic as 1,073,741,824, which still fits below int.MaxValue, and
        /// then widened to double.
        /// </summary>
        private const double BytesPerGigabyte = 1024 * 1024 * 1024;

        private enum StatusKind { Info, Done, Error }

        private static readonly char[] PathSeparators = { '/', '\\' };
        /// <summary>
        /// Read once per process from the assembly's informational version attribute, falling back
        /// to "?" when the attribute is absent.
        /// </summary>
        private static readonly string Version =
            typeof(MainWindow).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "?";
        private static readonly Duration ProgressAnimationDuration = new Duration(TimeSpan.FromMilliseconds(150));

        private StatusKind statusKind;
        private bool statusOffersRetry;
        /// <summary>
        /// Starts as a factory for an empty string, so the ShowStatus call made from the
        /// constructor through ShowLanguage has something to render.
        /// </summary>
        private Func<string> statusText = () => "";
        /// <summary>
        /// Null whenever no phase is in progress; ShowLanguage redraws progress texts only while it
        /// is set.
        /// </summary>
        private PatchProgress shownProgress;
        private PatcherInfo patcherInfo;
        private bool infoLoading;
        private bool patching;
        /// <summary>
        /// Phase and percent last handed to the total bar; SetProgress compares new reports against
        /// them.
        /// </summary>
        private PatchPhase? shownPhase;
        private double shownPercent;
        private double shownFilePercent;

        public MainWindow()
        {
            InitializeComponent();

            // Checking the option raises its Checked event, and LanguageOption_Checked returns
            // early because the language already matches.
            LanguageOption(Localization.Current).IsChecked = true;
            Localization.Changed += (_, _) => ShowLanguage();
            ShowLanguage();

            // The info task is started first and awaited only after patching, so the server status
            // loads alongside the patch run; RegisterAsync's task is not awaited.
            Loaded += async (_, _) =>
            {
                Whitelist.RegisterAsync();
                var info = ShowPatcherInfoAsync();
                await RunPatchAsync();
                await info;
            };
        }

        /// <summary>
        /// Redraws every language-dependent text from stored state rather than from fresh data.
        /// </summary>
        private void ShowLanguage()
        {
            Language = XmlLanguage.GetLanguage(Localization.Culture.IetfLanguageTag);
            ShowStatus();
            if (shownProgress != null)
            {
                ShowProgressTexts(shownProgress);
            }
            ShowTotalPercent();
            ShowEvent();
            ShowServerStatus();
        }

        /// <summary>
        /// Any value other than English or Chinese maps to the Czech option.
        /// </summary>
        private RadioButton LanguageOption(UiLanguage language) => language switch
        {
            UiLanguage.English => EnglishOption,
            UiLanguage.Chinese => ChineseOption,
            _ => CzechOption,
        };

        private void LanguageOption_Checked(object sender, RoutedEventArgs e)
        {
            var language = sender == EnglishOption ? UiLanguage.English
                : sender == ChineseOption ? UiLanguage.Chinese
                : UiLanguage.Czech;
            // Re-checking the current language, for example from the constructor, would otherwise
            // re-apply it and rewrite the config file.
            if (language == Localization.Current)
            {
                return;
            }
            Localization.Apply(language);
            // A failed save is only logged; the new language stays in effect for this session.
            try
            {
                PatcherConfig.SaveLanguage(language);
            }
            catch (Exception ex)
            {
                Log("patcher.cfg: CHYBA – " + ErrorText.Describe(ex));
            }
        }

        private async Task ShowPatcherInfoAsync()
        {
            // While infoLoading is set, the server widget shows the connecting state. If the load
            // fails, patcherInfo keeps its previous value, which is null on the first load.
            infoLoading = true;
            ShowServerStatus();
            try
            {
                patcherInfo = await PatcherInfo.LoadAsync();
            }
            catch (Exception ex)
            {
                Log("Stav serveru a event: CHYBA – " + ErrorText.Describe(ex));
            }
            infoLoading = false;
            ShowServerStatus();
            ShowEvent();
        }

        private void ShowServerStatus()
        {
            var state = patcherInfo?.ServerState;
            // The panel is shown while loading or once a state is known, and is collapsed when the
            // load failed or produced no state.
            ServerStatusPanel.Visibility = infoLoading || state != null
                ? Visibility.Visible
                : Visibility.Collapsed;
            if (!infoLoading && state == null)
            {
                return;
            }

            // The loading and maintenance states hide the label and move the dot and value further
            // left on the canvas.
            var big = infoLoading || state == ServerState.Maintenance;
            ServerStatusLabel.Visibility = big ? Visibility.Collapsed : Visibility.Visible;
            Canvas.SetLeft(ServerStatusDot, big ? 770 : 871);
            Canvas.SetLeft(ServerStatusValue, big ? 807 : 903);

            LocalizedText text;
            string dot;
            string brush;
            if (infoLoading)
            {
                (text, dot, brush) = (Texts.ServerConnecting, "server_status_offline.png", "ServerOfflineBrush");
            }
            else
            {
                (text, dot, brush) = state switch
                {
                    ServerState.Online => (Texts.ServerOnline, "server_status_online.png", "ServerOnlineBrush"),
                    ServerState.Maintenance => (Texts.ServerMaintenance, "server_status_maintenance.png", "ServerMaintenanceBrush"),
                    ServerState.Soon => (Texts.ServerSoon, "server_status_offline.png", "ServerOfflineBrush"),
                    _ => (Texts.ServerOffline, "server_status_offline.png", "ServerOfflineBrush"),
                };
            }

            // Loads the dot image from the application's own resources through a pack URI; a new
            // BitmapImage is created on each redraw.
            ServerStatusDot.Source = new BitmapImage(
                new Uri("pack://application:,,,/Assets/Skin/" + dot));
            ServerStatusText.Text = text.ToString();
            ServerStatusText.Foreground = (Brush)FindResource(brush);
        }

        private void ShowEvent()
        {
            var next = patcherInfo?.NextEvent;
            // The banner shows either the next event or an explicit no-event message, and is
            // collapsed when no info was loaded.
            var visible = next != null || (patcherInfo?.NoEventScheduled ?? false);
            EventBanner.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                return;
            }
            EventTitle.Text = next == null
                ? Texts.EventNone.ToString()
                : Texts.EventNext.Format(next.Title);
            EventStart.Text = next == null ? "" : Texts.EventWhen.Format(next.Start, next.Duration);
            EventStart.Visibility = next == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private async Task RunPatchAsync()
        {
            // Read once so the whole pass, including the elevation check, uses one directory.
            var gameDir = Config.GameDir;

            OutputBox.Clear();
            PlayButton.IsEnabled = false;
            patching = true;

            try
            {
                Log($"MelleTro {Version}, práva správce: {(Elevation.IsElevated ? "ano" : "ne")}");
                // Ends the pass early and offers a retry; RecheckButton_Click then tries to
                // restart the program elevated.
                if (Elevation.NeedsElevation(gameDir))
                {
                    Log("Do složky hry nelze zapisovat bez práv správce.");
                    // Tells from the command line that this process is already the elevated
                    // restart, so the extra line explains why write access is still missing.
                    if (Elevation.IsElevatedCopy(Environment.GetCommandLineArgs()))
                    {
                        Log("Patcher se spustil znovu jako správce, ale práva nedostal (např. vypnuté UAC na standardním účtu).");
                    }
                    ShowFinished(complete: false);
                    SetStatus(Texts.ResultNeedsAdmin, StatusKind.Error, offerRetry: true);
                    return;
                }

                if (GameLauncher.IsGameRunning())
                {
                    Log("Hra běží: kontrola a stahování se přeskočily.");
                    ShowFinished(complete: false);
                    SetStatus(Texts.ResultGameRunning, StatusKind.Info, offerRetry: true);
                    return;
                }

                // Shows the patch-list status before the background work starts, so the user sees
                // it at once.
                ShowProgress(new PatchProgress(PatchPhase.Patchlist, fileNumber: null, fileCount: 0, fileIndex: 0,
                                               doneBytes: 0, totalBytes: 0, bytesPerSecond: 0, fileDoneBytes: 0, fileTotalBytes: 0));
                // Both Progress<T> objects capture the UI synchronization context here, so Log and
                // ShowProgress run on the UI thread even though Patcher.Run reports from the pool
                // thread.
                var log = new Progress<string>(Log);
                var progress = new Progress<PatchProgress>(ShowProgress);
                var result = await Task.Run(() => Patcher.Run(gameDir, log, progress));

                ShowResult(result);
                // When the patch list failed, ShowResult has already reported it, so no file
                // summary is logged.
                if (result.PatchlistError == null)
                {
                    Log($"Hotovo: {result.UpToDate} aktuálních, {result.Downloaded} staženo, {result.Failed} chyb");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or from Patcher.Run ends the pass with a generic
                // error and a retry.
                ShowFinished(complete: false);
                SetStatus(Texts.ResultCheckFailed, StatusKind.Error, offerRetry: true);
                Log("CHYBA: " + ErrorText.Describe(ex));
            }
            finally
            {
                // Runs on every exit path, including the early returns, so Play is always
                // re-enabled.
                patching = false;
                PlayButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Logs the whole exception text. While a pass is running it leaves the status alone,
        /// because RunPatchAsync will set its own result.
        /// </summary>
        internal void ShowUnexpectedError(Exception ex)
        {
            Log("NEOČEKÁVANÁ CHYBA: " + ex);
            if (patching)
            {
                return;
            }
            ShowFinished(complete: false);
            SetStatus(Texts.ResultUnexpectedError, StatusKind.Error, offerRetry: true);
            PlayButton.IsEnabled = true;
        }

        private void ShowProgress(PatchProgress progress)
        {
            // Kept so a language change can redraw these texts from the same report.
            shownProgress = progress;
            ShowProgressTexts(progress);
            SetProgress(progress.Phase, progress.Percent);
            SetFileProgress(progress.FilePercent);
        }

        private void ShowProgressTexts(PatchProgress progress)
        {
            var downloading = progress.Phase == PatchPhase.Downloading;
            switch (progress.Phase)
            {
                case PatchPhase.Patchlist:
                    SetStatus(Texts.StatusPatchlist);
                    break;
                case PatchPhase.Checking:
                    // The lambda captures this report, so a later language switch re-formats the
                    // same file numbers.
                    SetStatus(() => Texts.StatusChecking.Format(progress.FileNumber, progress.FileCount));
                    break;
                case PatchPhase.Downloading:
                    SetStatus(() => Texts.StatusDownloading.Format(progress.FileNumber, progress.FileCount));
                    break;
            }

            // During the patch-list phase, the file and total rows are collapsed.
            MetaRow.Visibility = progress.Phase == PatchPhase.Patchlist ? Visibility.Collapsed : Visibility.Visible;
            MetaFile.Text = Texts.CurrentFile.Format(FileNameOf(progress.FileName));
            // Speed in megabytes per second: for example, 2,621,440 B/s divided by 1,048,576 gives
            // 2.5.
            MetaSpeed.Text = downloading && progress.BytesPerSecond > 0
                ? Texts.Speed.Format(progress.BytesPerSecond / BytesPerMegabyte)
                : "";
            // When the file's total size is 0, only the bytes done so far are shown.
            MetaSize.Text = !downloading ? ""
                : progress.FileTotalBytes > 0
                    ? FormatBytes(progress.FileDoneBytes) + " / " + FormatBytes(progress.FileTotalBytes)
                    : FormatBytes(progress.FileDoneBytes);
            TotalRow.Visibility = progress.Phase == PatchPhase.Patchlist ? Visibility.Collapsed : Visibility.Visible;
            // The property pattern matches only when TimeLeft has a value and binds it to left.
            TimeLeft.Text = downloading && progress.TimeLeft is { } left
                ? Texts.TimeLeft.Format(FormatTimeLeft(left))
                : "";
            TotalSize.Text = downloading ? FormatBytes(progress.DoneBytes) + " / " + FormatBytes(progress.TotalBytes) : "";
        }

        private void ShowResult(PatchResult result)
        {
            if (result.PatchlistError != null)
            {
                ShowFinished(complete: false);
                // A null phase lets the total bar drop to 0, because SetProgress only holds the
                // percent within an unchanged phase.
                SetProgress(null, 0);
                SetFileProgress(0);
                // An HTTP 404 is reported as a missing patch list; any other error is reported as
                // an unreachable server.
                var noPatchlist = result.PatchlistError is HttpStatusException { StatusCode: 404 };
                SetStatus(noPatchlist ? Texts.ResultNoPatchlist : Texts.ResultNoServer,
                          StatusKind.Error, offerRetry: true);
                return;
            }

            if (result.Failed > 0)
            {
                ShowFinished(complete: false);
                SetStatus(() => Texts.ResultSomeFailed.Format(result.Failed), StatusKind.Error, offerRetry: true);
                return;
            }

            ShowFinished(complete: true);
            // Success offers no retry; the text depends on whether anything was downloaded.
            SetStatus(result.Downloaded > 0 ? Texts.ResultUpdated : Texts.ResultUpToDate, StatusKind.Done);
        }

        /// <summary>
        /// Clears shownProgress so later language changes no longer redraw progress texts. MetaRow
        /// is Hidden, so it keeps its layout space, while TotalRow stays visible only on success.
        /// Success fills both bars with a null phase.
        /// </summary>
        private void ShowFinished(bool complete)
        {
            shownProgress = null;
            MetaRow.Visibility = Visibility.Hidden;
            TimeLeft.Text = "";
            TotalSize.Text = "";
            TotalRow.Visibility = complete ? Visibility.Visible : Visibility.Collapsed;
            if (complete)
            {
                SetProgress(null, 100);
                SetFileProgress(100);
            }
        }

        /// <summary>
        /// Passes the ToString method group rather than a string, so each redraw produces the text
        /// in the current language.
        /// </summary>
        private void SetStatus(LocalizedText text, StatusKind kind = StatusKind.Info, bool offerRetry = false)
            => SetStatus(text.ToString, kind, offerRetry);

        private void SetStatus(Func<string> text, StatusKind kind = StatusKind.Info, bool offerRetry = false)
        {
            statusText = text;
            statusKind = kind;
            statusOffersRetry = offerRetry;
            ShowStatus();
        }

        private void ShowStatus()
        {
            StatusText.Text = statusText();
            // Each style key must exist in the resources, because FindResource throws when it
            // cannot find one.
            StatusText.Style = (Style)FindResource(statusKind switch
            {
                StatusKind.Done => "StatusDoneText",
                StatusKind.Error => "StatusErrorText",
                _ => "InfoText",
            });

            RecheckButton.Visibility = statusOffersRetry ? Visibility.Visible : Visibility.Collapsed;
            var retryWidth = 0.0;
            if (statusOffersRetry)
            {
                // Measuring with unbounded size gives the button's natural width even before it
                // has been laid out. For example, a 120-wide button leaves 470 for the text.
                RecheckButton.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                retryWidth = RecheckButton.DesiredSize.Width;
            }
            StatusText.MaxWidth = StatusLineWidth - retryWidth;
        }

        private void SetProgress(PatchPhase? phase, double percent)
        {
            // Within one phase the bar never goes back: Checking at 40 followed by Checking at 35
            // stays at 40. A change of phase, such as to Downloading at 5, accepts the lower
            // value.
            if (phase == shownPhase && percent < shownPercent)
            {
                percent = shownPercent;
            }
            shownPhase = phase;
            // Passes the old shownPercent as the starting point before it is updated.
            MoveBar(TotalProgress, shownPercent, percent);
            shownPercent = percent;
            ShowTotalPercent();
        }

        private void SetFileProgress(double percent)
        {
            MoveBar(FileProgress, shownFilePercent, percent);
            shownFilePercent = percent;
        }

        private void ShowTotalPercent()
        {
            // Floors the value, so 99.7 reads as 99 until completion sets 100.
            TotalPercent.Text = Texts.TotalProgress.Format(Math.Floor(shownPercent));
        }

        private static void MoveBar(ProgressBar bar, double from, double to)
        {
            // A running animation hides local Value changes, so a decrease first removes it by
            // passing null and then sets the value instantly. An increase animates from the
            // current animated value to the target over 150 ms. An equal value does nothing.
            if (to < from)
            {
                bar.BeginAnimation(RangeBase.ValueProperty, null);
                bar.Value = to;
            }
            else if (to > from)
            {
                bar.BeginAnimation(RangeBase.ValueProperty, new DoubleAnimation
                {
                    To = to,
                    Duration = ProgressAnimationDuration,
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
                });
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the window only after Launch returns without throwing.
                GameLauncher.Launch(Config.GameDir);
                Close();
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // 1223 is the Win32 code for a cancelled operation; the current retry offer is
                // kept as it was.
                SetStatus(Texts.LaunchCancelled, StatusKind.Info, statusOffersRetry);
            }
            catch (FileNotFoundException)
            {
                // Offers a recheck, because a patching pass can restore the missing executable.
                SetStatus(() => Texts.LaunchExeMissing.Format("Syvero.exe"), StatusKind.Error, offerRetry: true);
            }
            catch (Exception ex)
            {
                SetStatus(Texts.LaunchFailed, StatusKind.Error, statusOffersRetry);
                Log("CHYBA: " + ErrorText.Describe(ex));
            }
        }

        /// <summary>
        /// When elevation is needed, the single-instance lock is released so an elevated copy can
        /// claim it. If RestartElevated returns true, this window closes. Otherwise the lock is
        /// claimed back, and the window closes if another instance took it in the meantime. A
        /// Win32Exception stops without re-running the pass; a false result falls through to
        /// RunPatchAsync.
        /// </summary>
        private async void RecheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (Elevation.NeedsElevation(Config.GameDir))
            {
                SingleInstance.Release();
                var elevationFailed = false;
                try
                {
                    if (Elevation.RestartElevated())
                    {
                        Close();
                        return;
                    }
                }
                catch (Win32Exception ex)
                {
                    Log("Spuštění jako správce: CHYBA – " + ErrorText.Describe(ex));
                    elevationFailed = true;
                }

                if (!SingleInstance.Claim(Config.GameDir))
                {
                    Close();
                    return;
                }
                if (elevationFailed)
                {
                    return;
                }
            }

            await RunPatchAsync();
        }

        private void NewsBanner_Click(object sender, RoutedEventArgs e) => OpenLink("https://discord.gg/example");
        private void WebLink_Click(object sender, RoutedEventArgs e) => OpenLink("https://www.game.example");
        private void PresentationLink_Click(object sender, RoutedEventArgs e) => OpenLink("https://presentation.game.example/");
        private void DiscordLink_Click(object sender, RoutedEventArgs e) => OpenLink("https://discord.gg/example");
        private void SupportLink_Click(object sender, RoutedEventArgs e) => OpenLink("https://www.game.example/supportinfo");

        /// <summary>
        /// A failure to open the browser is only logged and does not change the status.
        /// </summary>
        private void OpenLink(string url)
        {
            try
            {
                Browser.Open(url);
            }
            catch (Exception ex)
            {
                Log($"Odkaz {url}: CHYBA – " + ErrorText.Describe(ex));
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so the button state is checked
            // first.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// F12 toggles the log. Each Escape closes one panel, the settings panel before the log.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                LogPanel.Visibility = LogPanel.IsVisible ? Visibility.Collapsed : Visibility.Visible;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && SettingsPanel.IsVisible)
            {
                SettingsPanel.Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && LogPanel.IsVisible)
            {
                LogPanel.Visibility = Visibility.Collapsed;
                e.Handled = true;
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e) => SettingsPanel.Open();

        private void LogCloseButton_Click(object sender, RoutedEventArgs e) => LogPanel.Visibility = Visibility.Collapsed;

        private void Log(string line)
        {
            // Appends CRLF so each call ends its own line, then keeps the newest line in view.
            OutputBox.AppendText(line + "\r\n");
            OutputBox.ScrollToEnd();
        }

        /// <summary>
        /// For example, "data/maps/a.bin" has its last separator at index 9 and yields "a.bin". A
        /// name with no separator gives -1 + 1 = 0, which is the whole name, and null gives "".
        /// </summary>
        private static string FileNameOf(string name)
            => name?.Substring(name.LastIndexOfAny(PathSeparators) + 1) ?? "";

        /// <summary>
        /// Uses binary units and the UI culture's decimal separator. For example, 512,000 bytes
        /// gives "500 kB", 5,242,880 gives "5.0 MB", and anything from 1 GiB up is shown with two
        /// decimals.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes < BytesPerMegabyte)
            {
                return string.Format(Localization.Culture, "{0:0} kB", bytes / BytesPerKilobyte);
            }
            if (bytes < BytesPerGigabyte)
            {
                return string.Format(Localization.Culture, "{0:0.0} MB", bytes / BytesPerMegabyte);
            }
            return string.Format(Localization.Culture, "{0:0.00} GB", bytes / BytesPerGigabyte);
        }

        /// <summary>
        /// Rounds up within each unit: 59.2 s becomes 60 seconds and 90 s becomes 2 minutes. Hours
        /// are passed unrounded to the text's own format.
        /// </summary>
        private static string FormatTimeLeft(TimeSpan left)
        {
            if (left.TotalSeconds < 60)
            {
                return Texts.SecondsLeft.Format(Math.Ceiling(left.TotalSeconds));
            }
            if (left.TotalMinutes < 60)
            {
                return Texts.MinutesLeft.Format(Math.Ceiling(left.TotalMinutes));
            }
            return Texts.HoursLeft.Format(left.TotalHours);
        }
    }
}
