/*
 * Base for pad add-ons: Initialize stores the owning pad, and UpdateModule is an empty per-frame
 * hook.
 */
using Titan.GameStates;

using UnityEngine;

namespace Titan.Match
{
    public abstract class PadModule : MonoBehaviour
    {
        protected Pad pad;

        public virtual void Initialize(Pad pad)
        {
            this.pad = pad;
        }

        public virtual void UpdateModule() { }
    }
}
