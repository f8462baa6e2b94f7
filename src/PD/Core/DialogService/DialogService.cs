using System;
using System.Collections.Generic;

namespace PD.Core.DialogService
{
    /// <summary>
    /// Registers dialogs by name and builds a new context for each opening.
    /// </summary>
    public interface IDialogService
    {
        DialogContext GetDialog(string name);

        DialogBuilder AddDialog<TDialog>(string name) where TDialog : IDialog;

        void OpenMsgBox(MessageBoxType type, params MessageBoxAction[] actions);
    }

    /// <summary>
    /// Marks the window type that hosts a dialog's pages.
    /// </summary>
    public interface IDialog
    {
    }

    /// <summary>
    /// What a dialog page uses to move on, to close its dialog and to reach the state its pages share.
    /// </summary>
    public interface IDialogNavigation
    {
        object SharedContext { get; set; }

        void GoForward(NavigationContext context);

        void Close();

        void Close(NavigationContext context);
    }

    /// <summary>
    /// A dialog's name, its window type and its page types in the order they are shown.
    /// </summary>
    public abstract class DialogBuilder
    {
        protected DialogBuilder(string name, Type dialog)
        {
            Name = name;
            Dialog = dialog;
            Pages = new List<Type>();
        }

        public string Name { get; private set; }

        public Type Dialog { get; private set; }

        public List<Type> Pages { get; private set; }

        public DialogBuilder AddPage<TPage>()
        {
            Pages.Add(typeof(TPage));
            return this;
        }

        public abstract DialogContext Build();

        public abstract DialogContext Open(NavigationContext context);

        public abstract DialogContext OpenModal(NavigationContext context);
    }

    /// <summary>
    /// One opening of a dialog; SharedContext belongs to this opening only.
    /// </summary>
    public abstract class DialogContext
    {
        public string Name { get; protected set; }

        public bool IsOpen { get; protected set; }

        public object SharedContext { get; set; }

        public abstract void Open(NavigationContext context);

        public abstract void OpenModal(NavigationContext context);

        public abstract void Close();
    }

    public enum MessageBoxType
    {
    }

    public class MessageBoxAction
    {
    }
}
