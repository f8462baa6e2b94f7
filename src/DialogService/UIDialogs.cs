/*
 * Keeps dialog builders under names and builds dialog contexts from them. AddDialog creates a
 * UIDialogBuilder for the dialog type and stores it. GetDialog looks up that builder and builds a
 * new context on every call.
 */
using System;
using System.Collections.Generic;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.DialogService
{


    public class DefaultDialogService : IDialogService
    {
        private readonly Dictionary<string, DialogBuilder> _dialogs = new Dictionary<string, DialogBuilder>();

        public DialogContext GetDialog(string name)
        {
            // An unregistered name throws KeyNotFoundException from the dictionary.
            return _dialogs[name].Build();
        }

        public DialogBuilder AddDialog<TDialog>(string name) where TDialog : IDialog
        {
            var dialog = new UIDialogBuilder(name, typeof (TDialog));
            // A name that is already registered makes Dictionary.Add throw an ArgumentException,
            // so each name maps to exactly one builder.
            _dialogs.Add(name, dialog);
            return dialog;
        }

        public void OpenMsgBox(MessageBoxType type, params MessageBoxAction[] actions)
        {
            throw new NotSupportedException();
        }

        
    }

    public class UIDialogBuilder : DialogBuilder
    {
        public UIDialogBuilder(string name, Type dialogType) : base(name, dialogType)
        {
        }

        public override DialogContext Build()
        {
            return new UIDialogContext(Name, Dialog, Pages);
        }

        public override DialogContext Open(NavigationContext context)
        {
            // Each open builds a fresh context, and returning it lets the caller keep hold of the
            // opened dialog.
            var dialog = Build();
            dialog.Open(context);
            return dialog;
        }

        public override DialogContext OpenModal(NavigationContext context)
        {
            var dialog = Build();
            dialog.OpenModal(context);
            return dialog;
        }
    }
}
