/*
 * Bit flags choosing no hand, the left, the right, or both hands.
 */
using System;

namespace MireVio.Demos.TechRetailInStore.Controls
{
    [Flags]
    [Serializable]
    public enum HandFlags
    {
        None = 0,
        LeftHand = 1 << 0,
        RightHand = 1 << 1,
        BothHands = LeftHand | RightHand
    }
}
