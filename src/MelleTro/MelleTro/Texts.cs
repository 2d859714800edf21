/*
 * Holds every UI string as a static LocalizedText built from Czech, English and Chinese variants,
 * grouped by screen area. Several are composite format strings whose {n} placeholders a caller
 * fills, and the variants of one entry carry the same placeholders. Because XAML finds texts by
 * "Text." plus the field name, renaming a field also renames its resource key.
 */
namespace MelleTro
{
    /// <summary>Všechny texty rozhraní. Texty pro XAML jsou v prostředcích aplikace pod klíčem „Text.“ + název pole.</summary>
    internal static class Texts
    {
        // --- hlavní okno ---
        public static readonly LocalizedText Recheck = new("Zkusit znovu", "Try again", "重试");
        /// <summary>
        /// A separate label from the next four, which match the four ServerState values by name.
        /// </summary>
        public static readonly LocalizedText ServerConnecting = new("Připojování…", "Connecting…", "正在连接…");
        public static readonly LocalizedText ServerOnline = new("Online", "Online", "在线");
        public static readonly LocalizedText ServerMaintenance = new("Údržba serveru", "Server maintenance", "服务器维护中");
        public static readonly LocalizedText ServerSoon = new("Brzy", "Soon", "即将开放");
        public static readonly LocalizedText ServerOffline = new("Offline", "Offline", "离线");
        public static readonly LocalizedText EventNext = new("Příští event: {0}", "Next event: {0}", "下一个活动：{0}");
        public static readonly LocalizedText EventNone = new("Žádný event není naplánovaný", "No event planned", "暂无活动安排");
        /// <summary>
        /// {0:g} is the general short date and short time pattern of the formatting culture;
        /// "h\\:mm" reaches the format as h\:mm, where the backslash escapes the colon, so 90
        /// minutes prints as 1:30.
        /// </summary>
        public static readonly LocalizedText EventWhen = new("{0:g}, délka {1:h\\:mm} h", "{0:g}, lasts {1:h\\:mm} h", "{0:g}，持续 {1:h\\:mm} 小时");

        // --- kontrola a stahování ---
        public static readonly LocalizedText StatusPatchlist = new("Stahuje se seznam souborů…", "Downloading the file list…", "正在下载文件列表…");
        /// <summary>
        /// Two placeholders in the same order in every language; Chinese joins them with a slash.
        /// </summary>
        public static readonly LocalizedText StatusChecking = new("Kontrola souborů {0} z {1}", "Checking files {0} of {1}", "正在检查文件 {0}/{1}");
        /// <summary>
        /// Same two-placeholder shape as StatusChecking.
        /// </summary>
        public static readonly LocalizedText StatusDownloading = new("Stahování souborů {0} z {1}", "Downloading files {0} of {1}", "正在下载文件 {0}/{1}");
        public static readonly LocalizedText CurrentFile = new("Soubor: {0}", "File: {0}", "文件：{0}");
        /// <summary>
        /// "0.0" keeps exactly one decimal, so 2.345 becomes 2.3; the decimal separator follows the
        /// formatting culture.
        /// </summary>
        public static readonly LocalizedText Speed = new("{0:0.0} MB/s", "{0:0.0} MB/s", "{0:0.0} MB/秒");
        public static readonly LocalizedText TimeLeft = new("zbývá {0}", "{0} left", "剩余 {0}");
        /// <summary>
        /// Seconds and minutes print the value as given; hours keep one decimal, so 1.24 becomes
        /// 1.2.
        /// </summary>
        public static readonly LocalizedText SecondsLeft = new("{0} s", "{0} s", "{0} 秒");
        public static readonly LocalizedText MinutesLeft = new("{0} min", "{0} min", "{0} 分钟");
        public static readonly LocalizedText HoursLeft = new("{0:0.0} h", "{0:0.0} h", "{0:0.0} 小时");
        /// <summary>
        /// Czech writes a space before the percent sign, English and Chinese do not; Percent below
        /// follows the same rule.
        /// </summary>
        public static readonly LocalizedText TotalProgress = new("Celkem {0} %", "Total {0}%", "总进度 {0}%");

        // --- výsledek ---
        public static readonly LocalizedText ResultUpToDate = new("Hra je aktuální.", "The game is up to date.", "游戏已是最新版本。");
        public static readonly LocalizedText ResultUpdated = new("Hra byla aktualizována.", "The game has been updated.", "游戏已更新。");
        /// <summary>
        /// The placeholder sits at the end of the sentence in all three variants.
        /// </summary>
        public static readonly LocalizedText ResultSomeFailed = new("Nepodařilo se stáhnout souborů: {0}.", "Files that failed to download: {0}.", "下载失败的文件：{0} 个。");
        public static readonly LocalizedText ResultNoPatchlist = new("Server nemá seznam souborů.", "The server has no file list.", "服务器上没有文件列表。");
        public static readonly LocalizedText ResultNoServer = new("Nelze se spojit se serverem.", "Cannot connect to the server.", "无法连接服务器。");
        public static readonly LocalizedText ResultNeedsAdmin = new("Do složky hry nelze zapisovat. Zkuste to znovu jako správce.", "The game folder is not writable. Try again as administrator.", "无法写入游戏文件夹。请以管理员身份重试。");
        public static readonly LocalizedText ResultGameRunning = new("Hra běží, soubory se nekontrolovaly.", "The game is running, files were not checked.", "游戏正在运行，未检查文件。");
        public static readonly LocalizedText ResultCheckFailed = new("Kontrola souborů selhala.", "Checking the files failed.", "文件检查失败。");
        public static readonly LocalizedText ResultUnexpectedError = new("Nastala neočekávaná chyba.", "An unexpected error occurred.", "发生意外错误。");

        // --- spuštění hry ---
        public static readonly LocalizedText LaunchCancelled = new("Spuštění hry bylo zrušeno.", "Starting the game was cancelled.", "已取消启动游戏。");
        public static readonly LocalizedText LaunchExeMissing = new("Ve složce hry chybí {0}.", "{0} is missing from the game folder.", "游戏文件夹中缺少 {0}。");
        public static readonly LocalizedText LaunchFailed = new("Hru se nepodařilo spustit.", "The game could not be started.", "无法启动游戏。");

        // --- nastavení hry ---
        public static readonly LocalizedText GameSettings = new("Nastavení hry", "Game settings", "游戏设置");
        public static readonly LocalizedText Resolution = new("Rozlišení", "Resolution", "分辨率");
        public static readonly LocalizedText DisplayMode = new("Režim zobrazení", "Display mode", "显示模式");
        public static readonly LocalizedText Windowed = new("V okně", "Windowed", "窗口");
        public static readonly LocalizedText Fullscreen = new("Celá obrazovka", "Fullscreen", "全屏");
        public static readonly LocalizedText Fps = new("Snímky za sekundu", "Frames per second", "帧率");
        /// <summary>
        /// Four labels, as many as the levels 2 to 5 that GameSettings notes for the shadow panel.
        /// </summary>
        public static readonly LocalizedText Shadows = new("Stíny", "Shadows", "阴影");
        public static readonly LocalizedText ShadowVeryLow = new("Velmi nízké", "Very low", "很低");
        public static readonly LocalizedText ShadowLow = new("Nízké", "Low", "低");
        public static readonly LocalizedText ShadowMedium = new("Střední", "Medium", "中");
        public static readonly LocalizedText ShadowHigh = new("Vysoké", "High", "高");
        public static readonly LocalizedText Music = new("Hudba", "Music", "音乐");
        public static readonly LocalizedText Effects = new("Efekty", "Effects", "音效");
        public static readonly LocalizedText Percent = new("{0} %", "{0}%", "{0}%");
        public static readonly LocalizedText Video = new("Úvodní video", "Intro video", "开场视频");
        public static readonly LocalizedText LoginMusic = new("Hudba při přihlášení", "Login music", "登录音乐");
        public static readonly LocalizedText Save = new("Uložit", "Save", "保存");
        public static readonly LocalizedText Cancel = new("Zrušit", "Cancel", "取消");
        /// <summary>
        /// Differs from ResultGameRunning above: this one speaks of saving settings, that one of
        /// files left unchecked.
        /// </summary>
        public static readonly LocalizedText GameRunning = new("Hra běží. Nastavení lze uložit až po jejím ukončení.", "The game is running. Settings can be saved once it is closed.", "游戏正在运行。关闭游戏后才能保存设置。");
        /// <summary>
        /// Both this and SettingsSaveFailed end with one placeholder after the colon.
        /// </summary>
        public static readonly LocalizedText SettingsLoadFailed = new("Nastavení nelze načíst: {0}", "Settings could not be loaded: {0}", "无法加载设置：{0}");
        public static readonly LocalizedText SettingsSaveFailed = new("Nastavení nelze uložit: {0}", "Settings could not be saved: {0}", "无法保存设置：{0}");
    }
}
