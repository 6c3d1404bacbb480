/*
 * Keeps a list of named environments, each a scene object, and shows one at a time: switching
 * activates the match, deactivates every other one and raises onEnvironmentChanged. Lookups by
 * name or by active state return a default, invalid environment when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    public class EnvironmentSwitcher : MonoBehaviour
    {
        [Serializable]
        public struct Environment
        {
            public string name;
            public GameObject sceneObject;
            public Sprite previewSprite;

            public bool IsValid => !string.IsNullOrWhiteSpace(name) && sceneObject != null;
        }

        [SerializeField]
        private List<Environment> environments = new List<Environment>();
        

        public event Action<Environment> onEnvironmentChanged;

        public IEnumerable<Environment> AllEnvironments
        {
            get
            {
                foreach (var environment in environments)
                    yield return environment;
            }
        }

        public void SwitchToEnvironment(string environmentName)
        {
            // Exact, case-sensitive match on name; with duplicate names the first wins.
            int envIndex = environments.FindIndex(e => e.name == environmentName);

            // An unknown name throws before any object is toggled.
            if (envIndex < 0)
            {
                throw new ArgumentException($"{nameof(environmentName)} = {environmentName} was not found!", nameof(environmentName));
            }

            for (int i = 0; i < environments.Count; i++)
            {
                environments[i].sceneObject.SetActive(i == envIndex);
            }
            onEnvironmentChanged?.Invoke(environments[envIndex]);
        }

        public Environment GetActiveEnvironment()
        {
            // Returns the first whose object is active in the hierarchy, which also requires its
            // parents to be active.
            foreach(var env in environments)
            {
                if (env.sceneObject.activeInHierarchy)
                    return env;
            }
            // Also default when none is active.
            return default;
        }

        public Environment GetEnvironment(string environmentName)
        {
            foreach (var env in environments)
            {
                if (env.name == environmentName)
                    return env;
            }
            // Not found gives default, whose null name makes IsValid false.
            return default;
        }

        // provides empty return value for the UnityEvents inspector
        public void InspectorSwitchToEnvironment(string environmentName)
        {
            SwitchToEnvironment(environmentName);
        }
    }
}
