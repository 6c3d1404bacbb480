using UnityEngine;

namespace MireVio.Demos.TechRetailInStore
{
    /// <summary>
    /// Holds no members; adding it to a scene has no effect.
    /// </summary>
    public class CaptureAllConfigurations : MonoBehaviour
    {

    }
}
