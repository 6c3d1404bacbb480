using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// Represents a UI component that can be bound to a UnityEngine.Component
    /// Non-generic base so the binder can gather all bindables in one query.
    /// </summary>
    public interface IComponentBindable : IBindableObject
    {
        /// <summary>
        /// Represents the currently bound object.
        /// </summary>
        new Component BoundObject { get; }
    }

    /// <summary>
    /// Represents a UI component that can be bound to a <typeparamref name="T"/>, where
    /// <typeparamref name="T"/> is a UnityEngine.Component.
    /// </summary>
    public interface IComponentBindable<T> : IComponentBindable
        where T : Component
    {
        /// <summary>
        /// Represents the object currently bound to this UI component.
        /// </summary>
        new T BoundObject { get; }
        /// <summary>
        /// Binds a new object to this UI component.
        /// </summary>
        /// <param name="target">The new object to bind.</param>
        void Bind(T target);

        /// <summary>
        /// Default interface implementation that exposes the typed BoundObject through the
        /// non-generic interface.
        /// </summary>
        Component IComponentBindable.BoundObject => BoundObject;
    }
}
