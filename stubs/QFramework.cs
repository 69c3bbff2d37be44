// Stand-in for QFramework (2023+ API generation): Architecture with models/systems/utilities, commands, queries,
// type events, BindableProperty, SimpleObjectPool, the delay action and the fluent string/object extensions used.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QFramework
{
    public interface IArchitecture
    {
        void RegisterSystem<TSystem>(TSystem system) where TSystem : ISystem;
        void RegisterModel<TModel>(TModel model) where TModel : IModel;
        void RegisterUtility<TUtility>(TUtility utility) where TUtility : IUtility;
        T GetSystem<T>() where T : class, ISystem;
        T GetModel<T>() where T : class, IModel;
        T GetUtility<T>() where T : class, IUtility;
        void SendCommand<TCommand>(TCommand command) where TCommand : ICommand;
        TResult SendQuery<TResult>(IQuery<TResult> query);
        void SendEvent<T>() where T : new();
        void SendEvent<T>(T e);
        IUnRegister RegisterEvent<T>(Action<T> onEvent);
    }

    public abstract class Architecture<T> : IArchitecture where T : Architecture<T>, new()
    {
        private static T mArchitecture;
        private readonly Dictionary<Type, object> mContainer = new();
        private readonly List<IModel> mModels = new();
        private readonly List<ISystem> mSystems = new();
        private readonly Dictionary<Type, Delegate> mEvents = new();
        private bool mInited;

        public static IArchitecture Interface
        {
            get
            {
                if (mArchitecture == null) MakeSureArchitecture();
                return mArchitecture;
            }
        }

        /// <summary>
        /// Unlike QFramework, no OnRegisterPatch hook runs here between Init and the model and
        /// system inits.
        /// </summary>
        private static void MakeSureArchitecture()
        {
            mArchitecture = new T();
            mArchitecture.Init();
            foreach (var model in mArchitecture.mModels.ToArray()) model.Init();
            foreach (var system in mArchitecture.mSystems.ToArray()) system.Init();
            mArchitecture.mInited = true;
        }

        /// <summary>Stand-in only: tears the architecture down (systems' then models' OnDeinit, events cleared) so the
        /// next Interface read builds a fresh one.</summary>
        public static void ResetArchitecture()
        {
            var arch = mArchitecture;
            if (arch == null) return;
            mArchitecture = null;
            foreach (var system in arch.mSystems) system.Deinit();
            foreach (var model in arch.mModels) model.Deinit();
            arch.mSystems.Clear();
            arch.mModels.Clear();
            arch.mContainer.Clear();
            arch.mEvents.Clear();
        }

        protected abstract void Init();

        public void RegisterSystem<TSystem>(TSystem system) where TSystem : ISystem
        {
            system.SetArchitecture(this);
            mContainer[typeof(TSystem)] = system;
            mSystems.Add(system);
            if (mInited) system.Init();
        }

        public void RegisterModel<TModel>(TModel model) where TModel : IModel
        {
            model.SetArchitecture(this);
            mContainer[typeof(TModel)] = model;
            mModels.Add(model);
            if (mInited) model.Init();
        }

        public void RegisterUtility<TUtility>(TUtility utility) where TUtility : IUtility => mContainer[typeof(TUtility)] = utility;

        public TSystem GetSystem<TSystem>() where TSystem : class, ISystem => Get<TSystem>();
        public TModel GetModel<TModel>() where TModel : class, IModel => Get<TModel>();
        public TUtility GetUtility<TUtility>() where TUtility : class, IUtility => Get<TUtility>();
        private TItem Get<TItem>() where TItem : class => mContainer.TryGetValue(typeof(TItem), out var o) ? o as TItem : null;

        public void SendCommand<TCommand>(TCommand command) where TCommand : ICommand
        {
            command.SetArchitecture(this);
            command.Execute();
        }

        public TResult SendQuery<TResult>(IQuery<TResult> query)
        {
            query.SetArchitecture(this);
            return query.Do();
        }

        public void SendEvent<TEvent>() where TEvent : new() => SendEvent(new TEvent());

        public void SendEvent<TEvent>(TEvent e)
        {
            if (mEvents.TryGetValue(typeof(TEvent), out var d)) ((Action<TEvent>)d)?.Invoke(e);
        }

        public IUnRegister RegisterEvent<TEvent>(Action<TEvent> onEvent)
        {
            mEvents.TryGetValue(typeof(TEvent), out var d);
            mEvents[typeof(TEvent)] = Delegate.Combine(d, onEvent);
            return new CustomUnRegister(() =>
            {
                if (mEvents.TryGetValue(typeof(TEvent), out var cur)) mEvents[typeof(TEvent)] = Delegate.Remove(cur, onEvent);
            });
        }
    }

    public interface IBelongToArchitecture { IArchitecture GetArchitecture(); }
    public interface ICanSetArchitecture { void SetArchitecture(IArchitecture architecture); }
    public interface ICanInit { void Init(); void Deinit(); }
    public interface ICanGetModel : IBelongToArchitecture { }
    public interface ICanGetSystem : IBelongToArchitecture { }
    public interface ICanGetUtility : IBelongToArchitecture { }
    public interface ICanRegisterEvent : IBelongToArchitecture { }
    public interface ICanSendEvent : IBelongToArchitecture { }
    public interface ICanSendCommand : IBelongToArchitecture { }
    public interface ICanSendQuery : IBelongToArchitecture { }

    public interface IController : IBelongToArchitecture, ICanSendCommand, ICanGetSystem, ICanGetModel, ICanRegisterEvent,
        ICanSendQuery, ICanGetUtility { }
    public interface ISystem : IBelongToArchitecture, ICanSetArchitecture, ICanGetModel, ICanGetUtility, ICanRegisterEvent,
        ICanSendEvent, ICanGetSystem, ICanInit { }
    public interface IModel : IBelongToArchitecture, ICanSetArchitecture, ICanGetUtility, ICanSendEvent, ICanInit { }
    public interface IUtility { }
    public interface ICommand : IBelongToArchitecture, ICanSetArchitecture, ICanGetSystem, ICanGetModel, ICanGetUtility,
        ICanSendEvent, ICanSendCommand, ICanSendQuery { void Execute(); }
    public interface IQuery<TResult> : IBelongToArchitecture, ICanSetArchitecture, ICanGetModel, ICanGetSystem, ICanSendQuery
    { TResult Do(); }

    public abstract class AbstractSystem : ISystem
    {
        private IArchitecture mArchitecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => mArchitecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => mArchitecture = architecture;
        void ICanInit.Init() => OnInit();
        void ICanInit.Deinit() => OnDeinit();
        protected abstract void OnInit();
        protected virtual void OnDeinit() { }
        // Called unqualified inside systems.
        protected TSystem GetSystem<TSystem>() where TSystem : class, ISystem => mArchitecture.GetSystem<TSystem>();
        protected TModel GetModel<TModel>() where TModel : class, IModel => mArchitecture.GetModel<TModel>();
        protected void SendEvent<TEvent>() where TEvent : new() => mArchitecture.SendEvent<TEvent>();
        protected void SendEvent<TEvent>(TEvent e) => mArchitecture.SendEvent(e);
    }

    public abstract class AbstractModel : IModel
    {
        private IArchitecture mArchitecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => mArchitecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => mArchitecture = architecture;
        void ICanInit.Init() => OnInit();
        void ICanInit.Deinit() => OnDeinit();
        protected abstract void OnInit();
        protected virtual void OnDeinit() { }
    }

    public abstract class AbstractCommand : ICommand
    {
        private IArchitecture mArchitecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => mArchitecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => mArchitecture = architecture;
        void ICommand.Execute() => OnExecute();
        protected abstract void OnExecute();
    }

    public abstract class AbstractQuery<T> : IQuery<T>
    {
        private IArchitecture mArchitecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => mArchitecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => mArchitecture = architecture;
        T IQuery<T>.Do() => OnDo();
        protected abstract T OnDo();
    }

    public static class CanGetModelExtension
    {
        public static T GetModel<T>(this ICanGetModel self) where T : class, IModel => self.GetArchitecture().GetModel<T>();
    }
    public static class CanGetSystemExtension
    {
        public static T GetSystem<T>(this ICanGetSystem self) where T : class, ISystem => self.GetArchitecture().GetSystem<T>();
    }
    public static class CanGetUtilityExtension
    {
        public static T GetUtility<T>(this ICanGetUtility self) where T : class, IUtility => self.GetArchitecture().GetUtility<T>();
    }
    public static class CanRegisterEventExtension
    {
        public static IUnRegister RegisterEvent<T>(this ICanRegisterEvent self, Action<T> onEvent) =>
            self.GetArchitecture().RegisterEvent(onEvent);
    }
    public static class CanSendCommandExtension
    {
        public static void SendCommand<T>(this ICanSendCommand self, T command) where T : ICommand =>
            self.GetArchitecture().SendCommand(command);
    }
    public static class CanSendEventExtension
    {
        public static void SendEvent<T>(this ICanSendEvent self) where T : new() => self.GetArchitecture().SendEvent<T>();
        public static void SendEvent<T>(this ICanSendEvent self, T e) => self.GetArchitecture().SendEvent(e);
    }
    public static class CanSendQueryExtension
    {
        public static TResult SendQuery<TResult>(this ICanSendQuery self, IQuery<TResult> query) =>
            self.GetArchitecture().SendQuery(query);
    }

    public interface IUnRegister { void UnRegister(); }

    public struct CustomUnRegister : IUnRegister
    {
        private Action mOnUnRegister;
        public CustomUnRegister(Action onUnRegister) => mOnUnRegister = onUnRegister;
        public void UnRegister()
        {
            mOnUnRegister?.Invoke();
            mOnUnRegister = null;
        }
    }

    /// <summary>Added to a GameObject to unregister its listeners when it is destroyed.</summary>
    public class UnRegisterOnDestroyTrigger : MonoBehaviour
    {
        private readonly List<IUnRegister> mUnRegisters = new();
        public void AddUnRegister(IUnRegister unRegister) => mUnRegisters.Add(unRegister);

        private void OnDestroy()
        {
            foreach (var u in mUnRegisters) u.UnRegister();
            mUnRegisters.Clear();
        }
    }

    public static class UnRegisterExtension
    {
        public static IUnRegister UnRegisterWhenGameObjectDestroyed(this IUnRegister unRegister, GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<UnRegisterOnDestroyTrigger>();
            if (!trigger) trigger = gameObject.AddComponent<UnRegisterOnDestroyTrigger>();
            trigger.AddUnRegister(unRegister);
            return unRegister;
        }
    }

    public class BindableProperty<T>
    {
        private T mValue;
        private Action<T> mOnValueChanged;

        public BindableProperty(T defaultValue = default) => mValue = defaultValue;

        public T Value
        {
            get => mValue;
            set
            {
                if (EqualityComparer<T>.Default.Equals(value, mValue)) return;
                mValue = value;
                mOnValueChanged?.Invoke(value);
            }
        }

        public IUnRegister Register(Action<T> onValueChanged)
        {
            mOnValueChanged += onValueChanged;
            return new CustomUnRegister(() => mOnValueChanged -= onValueChanged);
        }

        public override string ToString() => Value?.ToString();
    }

    public abstract class Pool<T>
    {
        protected readonly Stack<T> mCacheStack = new();
        protected Func<T> mFactory;
        public virtual T Allocate() => mCacheStack.Count == 0 ? mFactory() : mCacheStack.Pop();
        public abstract bool Recycle(T obj);
    }

    public class SimpleObjectPool<T> : Pool<T>
    {
        private readonly Action<T> mResetMethod;

        public SimpleObjectPool(Func<T> factoryMethod, Action<T> resetMethod = null, int initCount = 0)
        {
            mFactory = factoryMethod;
            mResetMethod = resetMethod;
            for (var i = 0; i < initCount; i++) mCacheStack.Push(mFactory());
        }

        public override bool Recycle(T obj)
        {
            mResetMethod?.Invoke(obj);
            mCacheStack.Push(obj);
            return true;
        }
    }

    public interface IAction { IEnumerator Execute(); }
    public interface IActionController { IAction Action { get; } }

    public class DelayAction : IAction
    {
        private readonly float mSeconds;
        private readonly Action mOnDelayFinish;
        public DelayAction(float seconds, Action onDelayFinish) { mSeconds = seconds; mOnDelayFinish = onDelayFinish; }

        public IEnumerator Execute()
        {
            yield return new WaitForSeconds(mSeconds);
            mOnDelayFinish?.Invoke();
        }
    }

    public static class DelayActionExtensions
    {
        /// <summary>Runs the callback after that many seconds of game time once started on a MonoBehaviour.</summary>
        public static IAction Delay<T>(this T selfBehaviour, float seconds, Action delayEvent) where T : MonoBehaviour =>
            new DelayAction(seconds, delayEvent);
    }

    public static class IActionExtensions
    {
        public static IActionController Start(this IAction self, MonoBehaviour monoBehaviour, Action<IActionController> onFinish = null)
        {
            var controller = new ActionController(self);
            monoBehaviour.StartCoroutine(Run(self, controller, onFinish));
            return controller;
        }

        private static IEnumerator Run(IAction action, IActionController controller, Action<IActionController> onFinish)
        {
            for (var e = action.Execute(); e.MoveNext();) yield return e.Current;
            onFinish?.Invoke(controller);
        }

        private class ActionController : IActionController
        {
            public ActionController(IAction action) => Action = action;
            public IAction Action { get; }
        }
    }

    public static class SystemStringExtension
    {
        public static bool IsNullOrEmpty(this string selfStr) => string.IsNullOrEmpty(selfStr);
    }

    public static class UnityEngineObjectExtension
    {
        public static T DestroySelfAfterDelayGracefully<T>(this T selfObj, float delay) where T : UnityEngine.Object
        {
            if (selfObj) UnityEngine.Object.Destroy(selfObj, delay);
            return selfObj;
        }
    }
}
