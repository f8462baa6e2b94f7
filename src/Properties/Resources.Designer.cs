namespace ProcessDocumentor.Metro.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ProcessDocumentor.Metro.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string App_OnUnhandledException_Application_level_error_message {
            get {
                return ResourceManager.GetString("App_OnUnhandledException_Application_level_error_message", resourceCulture);
            }
        }
        
        internal static string App_OnUnhandledException_Application_level_error_title {
            get {
                return ResourceManager.GetString("App_OnUnhandledException_Application_level_error_title", resourceCulture);
            }
        }
        
        internal static string Document_SavedSuccessfully {
            get {
                return ResourceManager.GetString("Document_SavedSuccessfully", resourceCulture);
            }
        }
        
        internal static string Document_Section_Title_AutoTitle {
            get {
                return ResourceManager.GetString("Document_Section_Title_AutoTitle", resourceCulture);
            }
        }
        
        internal static string Document_Section_Title_DefaultTitle {
            get {
                return ResourceManager.GetString("Document_Section_Title_DefaultTitle", resourceCulture);
            }
        }
        
        internal static string Image_was_copied_to_clipboard {
            get {
                return ResourceManager.GetString("Image_was_copied_to_clipboard", resourceCulture);
            }
        }
        
        internal static string Image_was_successfully_saved__Path_was_copied_to_clipboard_ {
            get {
                return ResourceManager.GetString("Image_was_successfully_saved__Path_was_copied_to_clipboard_", resourceCulture);
            }
        }
        
        internal static string Image_was_successfully_uploaded__Link_was_copied_to_clipboard_ {
            get {
                return ResourceManager.GetString("Image_was_successfully_uploaded__Link_was_copied_to_clipboard_", resourceCulture);
            }
        }
        
        internal static string MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced {
            get {
                return ResourceManager.GetString("MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced", resourceCulture);
            }
        }
        
        internal static string MainPage_StatusBar_SelectedSlide_0_1 {
            get {
                return ResourceManager.GetString("MainPage_StatusBar_SelectedSlide_0_1", resourceCulture);
            }
        }
        
        internal static string SlidesExplorerViewModel_DoDeleteSlide_Successfully_removed_0_slides {
            get {
                return ResourceManager.GetString("SlidesExplorerViewModel_DoDeleteSlide_Successfully_removed_0_slides", resourceCulture);
            }
        }
        
        internal static string SlidesExplorerViewModel_DoDeleteSlide_sure_delete_0_selected_slides {
            get {
                return ResourceManager.GetString("SlidesExplorerViewModel_DoDeleteSlide_sure_delete_0_selected_slides", resourceCulture);
            }
        }
    }
}
