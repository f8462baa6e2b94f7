/*
 * Copies application settings between the settings store and the options model shown to the user,
 * in both directions. MapToOptions reads the general, hotkey, capturing and editor sections from
 * the settings manager and fills the matching model groups. MapToSettings writes the same fields
 * back into the section objects returned by settings.Get. Hotkeys go through a Map extension when
 * loading and through the private Map method when saving. No save call is made here.
 */
using System.Windows.Input;
using PD.Core;
using PD.Core.HelperControllers;
using PD.Core.PDSettings;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.PDSettings.UISettings;

namespace ProcessDocumentor.Metro.Helpers
{
    public static class OptionsHelper
    {
        public static void MapToOptions(AppOptionsModel options, ISettingsManager settings)
        {
            var general = settings.Get<AppSettings.General>();

            options.General.CheckForUpdates = general.CheckForUpdates;
            options.General.PlaySound = general.PlaySound;
            options.General.KeepLastImages = general.KeepLastImages;
            options.General.NumberOfImagesToKeep = general.NumberOfImagesToKeep;
            options.General.ExitOnClose = general.ExitOnClose;
            // AutoSavePeriod, ActiveWindowSize and the two mouse capture options are copied with
            // Set on the existing object rather than being reassigned.
            options.General.AutoSavePeriod.Set(general.AutoSavePeriod);

            var hotkeys = settings.Get<AppSettings.Hotkeys>();

            options.Hotkeys.StartSession = hotkeys.StartStopSession.Map();
            options.Hotkeys.CaptureRegion = hotkeys.CaptureRegion.Map();
            options.Hotkeys.CaptureActiveScreen = hotkeys.CaptureActiveScreen.Map();
            options.Hotkeys.CaptureActiveWindow = hotkeys.CaptureActiveWindow.Map();

            var capture = settings.Get<AppSettings.Capturing>();

            options.Capturing.OpenEditorAfterScreenshot = capture.OpenEditorAfterScreenshot;
            options.Capturing.BlurExtendedEdges = capture.BlurExtendedEdges;
            options.Capturing.ActiveWindowSize.Set(capture.ActiveWindowSize);
            options.Capturing.LeftClickCaptureDelay = capture.LeftClickCaptureDelay;
            options.Capturing.RightClickCaptureDelay = capture.RightClickCaptureDelay;
            options.Capturing.CaptureMouseWithKey.Set(capture.CaptureMouseWithKey);
            options.Capturing.CaptureOnMouseUpAfterTimeout.Set(capture.CaptureOnMouseUpAfterTimeout);
            options.Capturing.HighlightCursor = capture.HighlightCursor;

            var editor = settings.Get<Editor>();

            options.Editor.TitleFontSize = editor.TitleFontSize;
            options.Editor.DescriptionFontSize = editor.DescriptionFontSize;
        }

        /// <summary>
        /// The field order differs from MapToOptions, but each field read there is written back
        /// here: six general, four hotkey, eight capturing and two editor fields.
        /// </summary>
        public static void MapToSettings(AppOptionsModel options, ISettingsManager settings)
        {
            var general = settings.Get<AppSettings.General>();

            general.CheckForUpdates = options.General.CheckForUpdates;
            general.PlaySound = options.General.PlaySound;
            general.ExitOnClose = options.General.ExitOnClose;
            general.AutoSavePeriod.Set(options.General.AutoSavePeriod);
            general.KeepLastImages = options.General.KeepLastImages;
            general.NumberOfImagesToKeep = options.General.NumberOfImagesToKeep;

            var hotkeys = settings.Get<AppSettings.Hotkeys>();

            Map(hotkeys.StartStopSession, options.Hotkeys.StartSession);
            Map(hotkeys.CaptureRegion, options.Hotkeys.CaptureRegion);
            Map(hotkeys.CaptureActiveScreen, options.Hotkeys.CaptureActiveScreen);
            Map(hotkeys.CaptureActiveWindow, options.Hotkeys.CaptureActiveWindow);

            var capture = settings.Get<AppSettings.Capturing>();

            capture.OpenEditorAfterScreenshot = options.Capturing.OpenEditorAfterScreenshot;
            capture.BlurExtendedEdges = options.Capturing.BlurExtendedEdges;
            capture.ActiveWindowSize.Set(options.Capturing.ActiveWindowSize);
            capture.LeftClickCaptureDelay = options.Capturing.LeftClickCaptureDelay;
            capture.RightClickCaptureDelay = options.Capturing.RightClickCaptureDelay;
            // Set is called with explicit type arguments for the modifier type and the key.
            capture.CaptureMouseWithKey.Set<CaptureMouseModifierType, Key>(options.Capturing.CaptureMouseWithKey);
            capture.CaptureOnMouseUpAfterTimeout.Set(options.Capturing.CaptureOnMouseUpAfterTimeout);
            capture.HighlightCursor = options.Capturing.HighlightCursor;

            var editor = settings.Get<Editor>();

            editor.TitleFontSize = options.Editor.TitleFontSize;
            editor.DescriptionFontSize = options.Editor.DescriptionFontSize;
        }

        /// <summary>
        /// Overwrites all four fields of the hotkey entity held by the settings section, so the
        /// section keeps the same object instead of receiving a new one.
        /// </summary>
        private static void Map(Hotkey entity, AppOptionsModel.HotkeyModel model)
        {
            entity.Alt = model.Alt;
            entity.Ctrl = model.Ctrl;
            entity.Shift = model.Shift;
            entity.Key = model.Key;
        }
    }
}
