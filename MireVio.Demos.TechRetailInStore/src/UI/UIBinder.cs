/*
 * Finds every IComponentBindable beneath this object, including inactive ones, and binds each one
 * to the components it accepts. Those components are the EnvironmentSwitcher and the
 * CustomizableGameObject, ViewableGameObject and ExaminableGameObject on the target. Binding runs
 * in Start when bindOnStart is set, or whenever BindAll(GameObject) is given a new target.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

namespace MireVio.Demos.TechRetailInStore.UI {
    public class UIBinder : MonoBehaviour {
        [SerializeField]
        private EnvironmentSwitcher environments = null;
        public EnvironmentSwitcher Environments => environments;

        [SerializeField]
        private GameObject target = null;
        public GameObject Target => target;

        [SerializeField]
        private bool bindOnStart = true;

        private List<IComponentBindable> bindables;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, and it fills both
        /// fields from whatever objects of those types the scene already contains.
        /// </summary>
        private void Reset() {
            environments = FindObjectOfType<EnvironmentSwitcher>();
            ExaminableGameObject examinable = FindObjectOfType<ExaminableGameObject>();
            if(examinable != null) {
                target = examinable.gameObject;
            }
        }

        private void Start() {
            if(bindOnStart) {
                BindAll();
            }
        }

        public void BindAll(GameObject target) {
            // Passing null still binds the environments but skips every target component.
            this.target = target;
            BindAll();
        }

        private void BindAll() {
            // The list is reused and cleared so that repeated binds do not add the same bindables
            // twice.
            if(bindables == null) {
                bindables = new List<IComponentBindable>();
            } else {
                bindables.Clear();
            }
            // Passing true includes inactive children, so hidden panels are bound too.
            GetComponentsInChildren<IComponentBindable>(true, bindables);

            if(environments != null) {
                BindChildren<EnvironmentSwitcher>(environments);
            }
            if(target != null) {
                // Each component type is checked on its own, so the target may carry any subset of
                // the three.
                if(target.TryGetComponent<CustomizableGameObject>(out CustomizableGameObject customizable)) {
                    BindChildren<CustomizableGameObject>(customizable);
                }
                if(target.TryGetComponent<ViewableGameObject>(out ViewableGameObject viewable)) {
                    BindChildren<ViewableGameObject>(viewable);
                }
                if(target.TryGetComponent<ExaminableGameObject>(out ExaminableGameObject examinable)) {
                    BindChildren<ExaminableGameObject>(examinable);
                }
            }
        }

        private void BindChildren<T>(T target) where T : Component {
            // A bindable that implements several IComponentBindable<T> interfaces receives one
            // Bind for each type it matches.
            foreach(IComponentBindable bindable in bindables.Where(b => b is IComponentBindable<T>)) {
                ((IComponentBindable<T>)bindable).Bind(target);
            }
        }
    }
}
