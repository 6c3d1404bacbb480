/*
 * Declares callbacks that a SelectionOutline's listeners receive when the outline is enabled,
 * disabled or shown; because it extends IEventSystemHandler, it can be the target of Unity event
 * system dispatch.
 */
namespace MireVio.Demos.TechRetailInStore.UI {
    public interface ISelectionOutlineListener : UnityEngine.EventSystems.IEventSystemHandler {
        void OnSelectionEnabled(SelectionOutline selection);
        void OnSelectionDisabled(SelectionOutline selection);

        void OnShown(SelectionOutline selection);
    }
}
