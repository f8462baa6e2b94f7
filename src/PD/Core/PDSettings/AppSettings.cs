/*
 * Groups the settings sections as nested [Serializable] classes, each setting its defaults in a
 * parameterless constructor, so a fresh instance is already a usable default. General also owns
 * the work and temp folder paths as static state: SetupWorkFloders fixes them and creates the
 * folders, and the temp-file, backup and cleanup helpers read them afterwards. Capturing keeps its
 * one WPF-typed value in a field that is only built when first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using PD.Core.Extenstions;
using PD.Core.HelperControllers;
using PD.Core.Input;
using PD.Core.PDSettings.Accounts;

namespace PD.Core.PDSettings
{
    /// <summary>
    /// The program's settings sections, each with its defaults set in its constructor. General,
    /// Accounts and License hold no WPF types.
    /// </summary>
    public static class AppSettings
    {
        [Serializable]
        public class General : ISettings
        {
            /// <summary>
            /// Sub-folder under the user's local application data folder that holds the work, temp
            /// and backup folders.
            /// </summary>
            private const string AppFolderName = "StepsToReproduce";

            /// <summary>
            /// Set again by SetupWorkFloders; the defaults let code that runs before it still find them.
            /// </summary>
            public static string WorkFolder { get; private set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName);
            /// <summary>
            /// Computed once from the initial WorkFolder; it does not follow a later WorkFolder
            /// change unless SetupWorkFloders reassigns both.
            /// </summary>
            public static string TempFolder { get; private set; } = Path.Combine(WorkFolder, "Temp");

            /// <summary>
            /// Defaults: update checks and sound on, images not kept with 50 as the count to keep,
            /// ExitOnClose on, and autosave enabled every 5 minutes.
            /// </summary>
            public General()
            {
                CheckForUpdates = true;
                PlaySound = true;
                KeepLastImages = false;
                NumberOfImagesToKeep = 50;
                ExitOnClose = true;
                AutoSavePeriod = new OptionEntry<int>(true, 5);
            }

            public DateTime? FirstStartupTime { get; set; }
            public bool CheckForUpdates { get; set; }
            public bool PlaySound { get; set; }
            public bool KeepLastImages { get; set; }
            public int NumberOfImagesToKeep { get; set; }
            public bool ExitOnClose { get; set; }
            /// <summary>
            /// Minutes between automatic saves.
            /// </summary>
            public OptionEntry<int> AutoSavePeriod { get; set; }

            /// <summary>
            /// The welcome document shown to new users, beside the program.
            /// </summary>
            public string PathToHelpFile
            {
                // Built on each read from the program's base directory, so it follows wherever the
                // program is installed.
                get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "welcome.ssx"); }
            }

            public static void SetupWorkFloders()
            {
                // SpecialFolderOption.Create makes the local application data folder if it is
                // missing; TempFolder is reassigned after WorkFolder because its initializer ran
                // only once.
                WorkFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppFolderName);
                TempFolder = Path.Combine(WorkFolder, "Temp");
                // CreateDirectory does nothing when the folder already exists, so calling this
                // again is harmless.
                Directory.CreateDirectory(WorkFolder);
                Directory.CreateDirectory(TempFolder);
            }

            /// <summary>
            /// Deletes what earlier runs left in the temp folder; files still in use stay.
            /// </summary>
            public static void TryClearAllTemps()
            {
                // The outer catch keeps a failure in checking or listing the folder from escaping,
                // so this method never throws.
                try
                {
                    if (!Directory.Exists(TempFolder))
                        return;

                    foreach (var file in Directory.GetFiles(TempFolder))
                    {
                        // Each file and sub-folder is tried on its own, so one locked entry
                        // doesn't stop the rest; any other exception type reaches the outer catch
                        // and ends the cleanup.
                        try { File.Delete(file); }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                    }

                    foreach (var dir in Directory.GetDirectories(TempFolder))
                    {
                        // The recursive flag removes the sub-folder together with everything
                        // inside it.
                        try { Directory.Delete(dir, true); }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// A new file path in the temp folder; <paramref name="ext"/> comes without a dot.
            /// </summary>
            public string GenerateTempFileName(string name, string ext)
            {
                // Recreated here in case the temp folder was removed after startup.
                Directory.CreateDirectory(TempFolder);
                var safeName = name.ToValidFileName();
                var unique = Guid.NewGuid().ToString("N");
                // A name that sanitizes to "shot" gives "shot_" plus the first 8 of the GUID's 32
                // hex digits; a name that sanitizes to nothing uses all 32 digits, so the file
                // never consists of only an extension.
                var fileName = safeName.Length == 0 ? unique : safeName + "_" + unique.Substring(0, 8);

                // TrimStart accepts the extension with or without its dot: "png" and ".png" both
                // give ".png".
                return Path.Combine(TempFolder, fileName + "." + (ext ?? "").TrimStart('.'));
            }

            /// <summary>
            /// A new .ssx path in the work folder's Backup sub-folder.
            /// </summary>
            public string GenerateBackupFilePath()
            {
                var folder = Path.Combine(WorkFolder, "Backup");
                Directory.CreateDirectory(folder);

                // Local time to the second plus 8 GUID hex digits, so two backups made in the same
                // second still get different names, and names sort by time.
                return Path.Combine(folder, string.Format("backup_{0:yyyyMMdd_HHmmss}_{1}.ssx", DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8)));
            }
        }

        [Serializable]
        public class Hotkeys : ISettings
        {
            public Hotkeys()
            {
                // Each capture hotkey stores a WPF Key value cast to int, with the same three
                // flags; S, R, F and W are the default keys.
                StartStopSession = new Hotkey(true, true, false, (int)Key.S);
                CaptureRegion = new Hotkey(true, true, false, (int)Key.R);
                CaptureActiveScreen = new Hotkey(true, true, false, (int)Key.F);
                CaptureActiveWindow = new Hotkey(true, true, false, (int)Key.W);
                // A recording started by hotkey captures the full screen unless changed.
                RecordingOnHotkeyType = MouseProcessorTypes.FullScreen;
            }

            public Hotkey StartStopSession { get; set; }
            public Hotkey CaptureRegion { get; set; }
            public Hotkey CaptureActiveScreen { get; set; }
            public Hotkey CaptureActiveWindow { get; set; }
            public MouseProcessorTypes RecordingOnHotkeyType { get; set; }
        }

        [Serializable]
        public class Capturing : ISettings
        {
            // Kept as object and made on first use, so this section can be created without WPF.
            private object _captureMouseWithKey;

            /// <summary>
            /// Defaults: editor opens after a capture, edge blur and cursor highlight on, no extra
            /// delay for either button, and both timed options off.
            /// </summary>
            public Capturing()
            {
                OpenEditorAfterScreenshot = true;
                BlurExtendedEdges = true;
                HighlightCursor = true;
                LeftClickCaptureDelay = 0;
                RightClickCaptureDelay = 0;
                // Off by default; 1024 is kept as the value used once the option is switched on.
                ActiveWindowSize = new OptionEntry<int>(false, 1024);
                CaptureOnMouseUpAfterTimeout = new OptionEntry<int>(false, 500);
            }

            public bool OpenEditorAfterScreenshot { get; set; }
            public bool BlurExtendedEdges { get; set; }
            public bool HighlightCursor { get; set; }
            public int LeftClickCaptureDelay { get; set; }
            public int RightClickCaptureDelay { get; set; }
            public OptionEntry<int> ActiveWindowSize { get; set; }
            /// <summary>
            /// Milliseconds the mouse button must be held before the capture is taken on release.
            /// </summary>
            public OptionEntry<int> CaptureOnMouseUpAfterTimeout { get; set; }
            public OptionEntry<CaptureMouseModifierType, Key> CaptureMouseWithKey
            {
                get
                {
                    // Built on first read as enabled, with no modifier type and left Ctrl;
                    // assigning null makes the next read build this default again.
                    if (_captureMouseWithKey == null)
                        _captureMouseWithKey = new OptionEntry<CaptureMouseModifierType, Key>(true, CaptureMouseModifierType.None, Key.LeftCtrl);

                    return (OptionEntry<CaptureMouseModifierType, Key>)_captureMouseWithKey;
                }
                set { _captureMouseWithKey = value; }
            }
        }

        [Serializable]
        public class Accounts : ISettings
        {
            public Accounts()
            {
                // Starts as an empty list rather than null, so accounts can be added without a
                // null check.
                ConnectedAccounts = new List<IAccount>();
            }

            public List<IAccount> ConnectedAccounts { get; set; }
        }

        [Serializable]
        public class License : ISettings
        {
            /// <summary>
            /// Null until the trial starts; the licence service reads it to choose between
            /// unlicensed, running-trial and ended-trial states.
            /// </summary>
            public DateTime? TrialPeriodStart { get; set; }
        }
    }
}
