// Stand-in for the Blend behaviours library (System.Windows.Interactivity): behaviours, triggers
// and trigger actions attached to elements through Interaction.Behaviors / Interaction.Triggers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Something attached to one element (its AssociatedObject).
    /// </summary>
    public abstract class AttachableBase : Animatable, IAttachedObject
    {
        private DependencyObject _associatedObject;

        protected DependencyObject AssociatedObjectInternal
        {
            get { return _associatedObject; }
        }

        /// <summary>
        /// This stub's Attach only stores the object and calls OnAttached. The library's
        /// behaviours, triggers and actions throw InvalidOperationException when already attached
        /// to another object, or when the object is not of their associated type.
        /// </summary>
        public virtual void Attach(DependencyObject dependencyObject)
        {
            _associatedObject = dependencyObject;
            OnAttached();
        }

        public virtual void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public interface IAttachedObject
    {
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    public abstract class Behavior : AttachableBase
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return (T)AssociatedObjectInternal; }
        }
    }

    public abstract class TriggerAction : AttachableBase
    {
        /// <summary>
        /// This stub always invokes. The library's CallInvoke runs Invoke only while the action's
        /// IsEnabled is true.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return (T)AssociatedObjectInternal; }
        }
    }

    /// <summary>
    /// A trigger action whose target is TargetObject (or the AssociatedObject when unset).
    /// </summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(TargetedTriggerAction<T>),
                new PropertyMetadata(null, (o, e) => ((TargetedTriggerAction<T>)o).OnTargetChanged(e.OldValue as T, e.NewValue as T)));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        protected T Target
        {
            get
            {
                if (TargetObject != null)
                    return TargetObject as T;
                return AssociatedObject as T;
            }
        }

        protected virtual void OnTargetChanged(T oldTarget, T newTarget)
        {
        }
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachableBase
    {
        // A dependency property, so the actions get the element's inheritance context and their
        // bindings (ElementName, DataContext) resolve.
        public static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        protected TriggerBase()
        {
            SetValue(ActionsProperty, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }

        public override void Attach(DependencyObject dependencyObject)
        {
            base.Attach(dependencyObject);
            foreach (var action in Actions)
                action.Attach(dependencyObject);
        }

        public override void Detach()
        {
            foreach (var action in Actions)
                action.Detach();
            base.Detach();
        }
    }

    /// <summary>
    /// Runs its actions when the associated element raises the named event.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
        }

        /// <summary>
        /// In this stub EventName is a plain property with no default, so leaving it unset fails on
        /// attach. In the library it is a dependency property that defaults to Loaded.
        /// </summary>
        public string EventName { get; set; }

        protected override void OnAttached()
        {
            var source = AssociatedObjectInternal;
            _event = source.GetType().GetEvent(EventName);
            if (_event == null)
                throw new ArgumentException(string.Format("{0} has no event {1}.", source.GetType().Name, EventName));
            var invoke = GetType().GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, invoke);
            _event.AddEventHandler(source, _handler);
        }

        protected override void OnDetaching()
        {
            if (_event != null)
                _event.RemoveEventHandler(AssociatedObjectInternal, _handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    public class BehaviorCollection : FreezableCollection<Behavior>
    {
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The element's behaviours; each is attached when added, since XAML fills the collection
        /// after the getter has returned it.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
                ((System.Collections.Specialized.INotifyCollectionChanged)behaviors).CollectionChanged += (s, e) => AttachNew(obj, e);
            }
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
                ((System.Collections.Specialized.INotifyCollectionChanged)triggers).CollectionChanged += (s, e) => AttachNew(obj, e);
            }
            return triggers;
        }

        private static void AttachNew(DependencyObject obj, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (IAttachedObject item in e.OldItems)
                    item.Detach();
            if (e.NewItems != null)
                foreach (IAttachedObject item in e.NewItems)
                    item.Attach(obj);
        }
    }
}
