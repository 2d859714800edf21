/*
 * A WPF overlay panel that loads the game settings file, shows it in controls and writes the
 * edited values back. Open loads the file into shown, fills the controls through ShowSettings,
 * starts a one-second timer that rechecks whether the game is running, and animates the card in.
 * Close stops that timer and raises Closed. Save rechecks that state, then passes shown together
 * with ReadControls to GameConfig.Save. The segmented switches for display mode, FPS and shadows
 * each slide a thumb through MoveThumb, and animateSwitch turns that animation off while values
 * are set from code.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelleTro
{
    public partial class GameSettingsPanel : UserControl
    {
        public GameSettingsPanel()
        {
            InitializeComponent();
            // Index i stands for shadow level i + 2, so VeryLow is 2 and High is 5. Separator i
            // sits between options i and i + 1, so both arrays must keep this order.
            shadowOptions = new RadioButton[] { ShadowVeryLowOption, ShadowLowOption, ShadowMediumOption, ShadowHighOption };
            shadowSeparators = new UIElement[] { ShadowSeparator1, ShadowSeparator2, ShadowSeparator3 };
            // The effects slider works in steps from 0 to 5. ShowSliderValues turns a step into a
            // percentage, for example 3 becomes 60.
            EffectsSlider.Maximum = 5;
            gameWatch.Tick += (_, _) => UpdateSaveState();
            // The error is kept as a delegate, so its text is rebuilt in the new language here.
            // The save state is refreshed only while the panel is shown.
            Localization.Changed += (_, _) => { ShowSliderValues(); if (IsVisible) UpdateSaveState(); };
        }

        /// <summary>Vyvolá se, když se panel zavře – ať už tlačítkem Uložit/Zrušit,
        /// nebo kliknutím mimo kartu.</summary>
        public event EventHandler Closed;

        private static readonly Duration OpenDuration = new Duration(TimeSpan.FromMilliseconds(180));
        private static readonly Duration SwitchDuration = new Duration(TimeSpan.FromMilliseconds(200));

        private readonly RadioButton[] shadowOptions;
        private readonly UIElement[] shadowSeparators;
        /// <summary>
        /// Polls the game state once a second, but only between Open and Close.
        /// </summary>
        private readonly DispatcherTimer gameWatch = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Stays false after a failed load, which keeps Save disabled so the default values can't
        /// overwrite a file that couldn't be read.
        /// </summary>
        private bool loaded;
        private bool gameRunning;
        /// <summary>
        /// Builds the current error text on demand. Null means there is no error to show.
        /// </summary>
        private Func<string> error;
        private bool animateSwitch;

        /// <summary>Nastavení načtená při otevření panelu. Při uložení slouží jako výchozí stav souboru.</summary>
        private GameSettings shown = new GameSettings();

        private static string ConfigPath => System.IO.Path.Combine(Config.GameDir, "config", "game.cfg");

        // --- otevření a zavření ---

        public void Open()
        {
            // Clears an error left over from an earlier opening.
            error = null;
            try
            {
                shown = GameConfig.Load(ConfigPath);
                loaded = true;
            }
            catch (Exception ex)
            {
                shown = new GameSettings();
                loaded = false;
                string reason = ErrorText.Describe(ex);
                // The reason is described once. The delegate formats it with whatever language is
                // active when it is called.
                error = () => Texts.SettingsLoadFailed.Format(reason);
            }
            ShowSettings(shown);
            UpdateSaveState();

            // Zatímco je panel otevřený, sleduje se, jestli se hra nespustila nebo neskončila – jinak by tlačítko Uložit
            // zůstalo zablokované, i když by se po zavření hry uložit dalo. Časovač běží jen po tuhle dobu.
            gameWatch.Start();

            // Panel se zobrazí a karta přitom vyjede kousek zespodu.
            Visibility = Visibility.Visible;
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, OpenDuration));
            // The card slides up from 8 units below its place to 0 over the same 180 ms as the
            // fade.
            CardOffset.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(8, 0, OpenDuration)
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            });

            // Kurzor klávesnice se přesune rovnou na rozlišení.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() => ResolutionBox.Focus()));
        }

        public void Close()
        {
            gameWatch.Stop();
            // Vysunutý seznam by po skrytí panelu zůstal viset ve vzduchu.
            ResolutionBox.IsDropDownOpen = false;
            Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        // --- načtení a uložení hodnot ---

        private void ShowSettings(GameSettings settings)
        {
            var resolutions = DisplayModes.Resolutions();
            // Rozlišení načtené z konfigurace se do seznamu přidá, i kdyby ho monitor nenabízel.
            if (!resolutions.Contains((settings.Width, settings.Height)))
            {
                resolutions.Add((settings.Width, settings.Height));
                // Tuples sort by width, then height, so the added size lands in order. For
                // example, (1280, 720) comes before (1920, 1080).
                resolutions.Sort();
            }
            var options = resolutions.Select(size => new ResolutionOption(size.Width, size.Height)).ToList();
            ResolutionBox.ItemsSource = options;
            // First always finds a match, because the configured size was added to the list above
            // if it was missing.
            ResolutionBox.SelectedItem = options.First(option => option.Width == settings.Width && option.Height == settings.Height);

            // While this is false, the Checked handlers move the thumbs straight to their place
            // instead of sliding them.
            animateSwitch = false;
            (settings.Windowed ? WindowedOption : FullscreenOption).IsChecked = true;
            (settings.GameFps == 120 ? Fps120Option : Fps60Option).IsChecked = true;
            // Level 2 gives index 0. A level outside 2 to 5 leaves every option unchecked.
            int shadowOption = settings.ShadowLevel - 2;
            for (int i = 0; i < shadowOptions.Length; i++)
                shadowOptions[i].IsChecked = i == shadowOption;
            // Called directly because unchecking raises no Checked event, so with no option
            // selected Shadow_Checked would never hide the thumb.
            ShowShadowThumb();
            animateSwitch = true;

            MusicSlider.Value = settings.MusicPercent;
            EffectsSlider.Value = settings.EffectsLevel;
            ShowSliderValues();
            VideoCheck.IsChecked = settings.Video;
            LoginMusicCheck.IsChecked = settings.LoginMusic;
        }

        private GameSettings ReadControls()
        {
            var resolution = (ResolutionOption)ResolutionBox.SelectedItem;
            int shadowOption = SelectedShadowOption();
            return new GameSettings
            {
                Width = resolution.Width,
                Height = resolution.Height,
                Windowed = WindowedOption.IsChecked == true,
                MusicPercent = (int)Math.Round(MusicSlider.Value),
                EffectsLevel = (int)Math.Round(EffectsSlider.Value),
                Video = VideoCheck.IsChecked == true,
                LoginMusic = LoginMusicCheck.IsChecked == true,
                // Když konfigurace obsahuje stupeň stínů, který panel nenabízí, a žádná možnost tedy
                // není vybraná, zůstane původní hodnota zachovaná.
                ShadowLevel = shadowOption >= 0 ? 2 + shadowOption : shown.ShadowLevel,
                GameFps = Fps120Option.IsChecked == true ? 120 : 60
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The game may have started since the last timer tick, so the button state is checked
            // again before writing.
            UpdateSaveState();
            if (!SaveButton.IsEnabled)
                return;
            try
            {
                string path = ConfigPath;
                // Refuses to write unless the config path really resolves inside the game
                // directory.
                SafePath.EnsureRealPathUnder(SafePath.GetRealPath(Config.GameDir), path);
                GameConfig.Save(path, shown, ReadControls());
                // The panel closes only on success. On failure it stays open and shows the error
                // notice.
                Close();
            }
            catch (Exception ex)
            {
                string reason = ErrorText.Describe(ex);
                error = () => Texts.SettingsSaveFailed.Format(reason);
                UpdateSaveState();
            }
        }

        // --- ostatní ovládání ---

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpdateSaveState()
        {
            gameRunning = GameLauncher.IsGameRunning();
            // Save is possible only after a successful load and while the game isn't running.
            SaveButton.IsEnabled = loaded && !gameRunning;

            // An error notice takes priority over the game-running warning. With neither, the
            // notice is hidden.
            if (error != null)
                ShowNotice(error(), "ErrorBackgroundBrush", "ErrorBorderBrush", "DangerBrush");
            else if (gameRunning)
                ShowNotice(Texts.GameRunning.ToString(), "WarningBackgroundBrush", "WarningBorderBrush", "WarningTextBrush");
            else
                Notice.Visibility = Visibility.Collapsed;
        }

        private void ShowNotice(string text, string backgroundKey, string borderKey, string foregroundKey)
        {
            NoticeText.Text = text;
            // Brushes are looked up by resource key, and WPF's FindResource throws if a key is
            // missing.
            NoticeText.Foreground = (Brush)FindResource(foregroundKey);
            Notice.Background = (Brush)FindResource(backgroundKey);
            Notice.BorderBrush = (Brush)FindResource(borderKey);
            Notice.Visibility = Visibility.Visible;
        }

        private void DisplayMode_Checked(object sender, RoutedEventArgs e)
        {
            bool windowed = WindowedOption.IsChecked == true;
            DisplayModeIcon.Data = (Geometry)FindResource(windowed ? "IconWindowed" : "IconFullscreen");
            // Plovoucí obdélník se sune k té možnosti, která se právě označila.
            MoveThumb(DisplayModeThumbOffset, windowed ? 0 : DisplayModeThumb.Width, animateSwitch);
        }

        private void Fps_Checked(object sender, RoutedEventArgs e)
        {
            // The thumb rests at 0 for 60 FPS and one thumb width to the right for 120 FPS.
            MoveThumb(FpsThumbOffset, Fps120Option.IsChecked == true ? FpsThumb.Width : 0, animateSwitch);
        }

        private void Shadow_Checked(object sender, RoutedEventArgs e)
        {
            ShowShadowThumb();
        }

        // --- kombinovaný přepínač stínů ---

        private int SelectedShadowOption()
        {
            // Returns -1 when no shadow option is checked.
            return Array.FindIndex(shadowOptions, option => option.IsChecked == true);
        }

        private void ShowShadowThumb()
        {
            // With selected = 2, separators 1 and 2 are hidden. With selected = 0, only separator
            // 0 is hidden, because index -1 matches nothing.
            int selected = SelectedShadowOption();
            // Oddělovače sousedící s vybranou možností se skryjí, plovoucí obdélník je překryje.
            for (int i = 0; i < shadowSeparators.Length; i++)
                shadowSeparators[i].Visibility = i == selected - 1 || i == selected
                    ? Visibility.Hidden : Visibility.Visible;

            // If the thumb was hidden, it jumps to its place rather than sliding from a stale
            // position.
            bool wasVisible = ShadowThumb.Visibility == Visibility.Visible;
            ShadowThumb.Visibility = selected >= 0 ? Visibility.Visible : Visibility.Hidden;
            if (selected >= 0)
                MoveThumb(ShadowThumbOffset, selected * ShadowThumb.Width, animateSwitch && wasVisible);
        }

        private static void MoveThumb(TranslateTransform offset, double x, bool animate)
        {
            // Passing null removes any running animation so the local value set below takes
            // effect. An animation without From starts from the current position.
            offset.BeginAnimation(TranslateTransform.XProperty, animate
                ? new DoubleAnimation(x, SwitchDuration) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } }
                : null);
            // Setting the base value as well keeps X at the target once the animation is gone.
            offset.X = x;
        }

        // --- hodnoty jezdců ---

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still setting up the sliders,
            // before the value text blocks exist.
            if (IsInitialized)
                ShowSliderValues();
        }

        private void ShowSliderValues()
        {
            MusicValue.Text = Texts.Percent.Format(Math.Round(MusicSlider.Value));
            // Steps 0 to 5 are shown as 0 to 100 percent, for example step 4 shows as 80.
            EffectsValue.Text = Texts.Percent.Format(Math.Round(EffectsSlider.Value) * 100 / 5);
        }

        // --- zavření panelu kliknutím mimo něj ---

        private void Backdrop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
            // Marking the click handled stops it from routing any further.
            e.Handled = true;
        }

        private void Card_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Klik do nastavení se nesmí propadnout na pozadí a zavřít panel.
            e.Handled = true;
        }

        /// <summary>Jedna nabízená kombinace rozlišení.</summary>
        private sealed class ResolutionOption
        {
            public ResolutionOption(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }

            /// <summary>
            /// Used as the display text of each item in the resolution box, for example "1920 ×
            /// 1080".
            /// </summary>
            public override string ToString() => $"{Width} × {Height}";
        }
    }
}
