using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI {
    /// <summary>
    /// Non-generic base so the binder can gather all bindables in one query.
    /// </summary>
    public interface IComponentBindable {
        Component BoundObject { get; }
    }
}
