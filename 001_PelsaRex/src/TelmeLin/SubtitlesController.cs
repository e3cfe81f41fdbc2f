/*
 * Asks the user to choose a subtitle language from a pop-up list and whether to remember that
 * choice, inside an application modal session. SetData rebuilds the list from the given languages,
 * and each item carries its lowercase two-letter ISO code. OK and Cancel stop the session with
 * codes 1000 and 1001, and the caller then reads SelectedLanguage and RememberLanguage.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using VD.Core;
using VD.Core.Localization;

namespace TelmeLin
{
    [Register ("SubtitlesController")]
    public class SubtitlesController : NSViewController
    {
        private List<SupportedLanguage> languages = new List<SupportedLanguage>();

        [Outlet]
        NSButton ButtonCancel { get; set; }

        [Outlet]
        NSButton ButtonOk { get; set; }

        [Outlet]
        NSButton CheckboxRemember { get; set; }

        [Outlet]
        NSTextField LabelMessage { get; set; }

        [Outlet]
        NSPopUpButton LanguagesList { get; set; }

        public SubtitlesController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Keeps the given list and rebuilds the menu from it; the outlets must be connected, so
        /// call this after the view has loaded.
        /// </summary>
        public void SetData(List<SupportedLanguage> _languages) {
            languages = _languages;
            LoadLanguages ();
        }
        
        public override void ViewDidLoad() {
            Localize ();
            base.ViewDidLoad ();
        }
        
        public override void ViewDidAppear() {
            base.ViewDidAppear ();
            // Makes OK the default button, so the Return key activates it.
            View.Window.DefaultButtonCell = ButtonOk.Cell;
        }

        void Localize() {
            LabelMessage.StringValue = "ChooseSubtitleLanguage".GetString();
            CheckboxRemember.Title = "RememberSubtitleLanguage".GetString();
            ButtonOk.Title = "Ok".GetString();
            ButtonCancel.Title = "Cancel".GetString();
        }

        public bool RememberLanguage { 
            get{
                return CheckboxRemember.State == NSCellStateValue.On;
            }
        }

        public string SelectedLanguage { 
            get{
                // Returns the code stored on the selected item, not its display name.
                return LanguagesList.SelectedItem.RepresentedObject as NSString;
            }
        }

        void LoadLanguages(){
            LanguagesList.Menu.RemoveAllItems ();

            foreach (var language in languages) {
                // Each item shows the language name and stores the lowercase two-letter ISO code
                // as an NSString, which SelectedLanguage reads back.
                var item = new NSMenuItem () { 
                    Title = language.Name, 
                    RepresentedObject = (NSString)language.Code.TwoLetterISOLanguageName.ToLower()
                }; 

                LanguagesList.Menu.AddItem (item);
            }

            // With an empty list no item is selected.
            if (languages.Count > 0) {
                LanguagesList.SelectItem (LanguagesList.Menu.ItemAt (0));
            }
        }

        [Action ("OkClicked:")]
        void OkClicked (Foundation.NSObject sender)
        {
			// Ignores calls without a sender, as Cancel does.
			if (sender == null)
				return;
            
            NSApplication.SharedApplication.StopModalWithCode (1000);
        }

        [Action ("CancelClicked:")]
        void CancelClicked (Foundation.NSObject sender)
        {
			if (sender == null)
				return;
            
            NSApplication.SharedApplication.StopModalWithCode (1001);
        }

        void ReleaseDesignerOutlets ()
        {
            if (LabelMessage != null) {
                LabelMessage.Dispose ();
                LabelMessage = null;
            }

            if (LanguagesList != null) {
                LanguagesList.Dispose ();
                LanguagesList = null;
            }

            if (CheckboxRemember != null) {
                CheckboxRemember.Dispose ();
                CheckboxRemember = null;
            }

            if (ButtonOk != null) {
                ButtonOk.Dispose ();
                ButtonOk = null;
            }

            if (ButtonCancel != null) {
                ButtonCancel.Dispose ();
                ButtonCancel = null;
            }
        }
    }
}
