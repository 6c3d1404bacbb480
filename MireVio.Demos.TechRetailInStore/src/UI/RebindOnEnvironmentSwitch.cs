/*
 * Keeps the UI bound to whatever environment becomes active. While this component is enabled, it
 * listens for environment changes from the UIBinder's switcher. On each change, it finds the first
 * ExaminableGameObject under the new environment's scene object and hands that object to BindAll.
 */
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore.UI
{
    /// <summary>
    /// This component simply auto-binds UI to elements in whatever environment we
    /// switch to.
    /// </summary>
    [RequireComponent(typeof(UIBinder))]
    public class RebindOnEnvironmentSwitch : MonoBehaviour
    {
        private UIBinder binder;

        private void Awake()
        {
            // RequireComponent puts a UIBinder on this GameObject, so the lookup has one to find.
            binder = GetComponent<UIBinder>();
        }

        private void OnEnable()
        {
            binder.Environments.onEnvironmentChanged += RebindOnEnvironmentChanged;
        }

        private void OnDisable()
        {
            binder.Environments.onEnvironmentChanged -= RebindOnEnvironmentChanged;
            
        }

        private void RebindOnEnvironmentChanged(EnvironmentSwitcher.Environment environment)
        {
            var examinable = environment.sceneObject.GetComponentInChildren<ExaminableGameObject>();
            // If the new environment has no examinable object, the existing bindings stay as they
            // were.
            if (examinable != null)
            {
                binder.BindAll(examinable.gameObject);
            }
        }
    }
}
