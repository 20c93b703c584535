// Stand-in for Unity's UI Toolkit events (UnityEngine.UIElements): EventBase, ChangeEvent<T> and value-changed registration.
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        // The element the event was sent to.
        public VisualElement target { get; internal set; }
    }

    public class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        /// <summary>
        /// GetPooled here builds a new event on every call, unlike Unity, which takes one from a
        /// pool.
        /// </summary>
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element) || callback == null) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }
}
