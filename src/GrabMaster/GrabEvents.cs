using System;

namespace GrabMaster
{
    /// <summary>
    /// Single global event bus for all grabbing / throwing / UI‐highlight state.
    /// Scripts call GrabEvents.Raise*, and UIManager (and others) subscribe.
    /// </summary>
    public static class GrabEvents
    {
        /// <summary>Grab‐target in/out of range</summary>
        public static event Action<bool> OnGrabbableInRangeChanged;

        /// <summary>Interactable (levers) in/out of range</summary>
        public static event Action<bool> OnInteractableInRangeChanged;

        /// <summary>Holding state toggled</summary>
        public static event Action<bool> OnHoldingChanged;

        /// <summary>Call when grab‐ray target comes in or out of range</summary>
        public static void RaiseGrabbableInRangeChanged(bool inRange) =>
            OnGrabbableInRangeChanged?.Invoke(inRange);

        /// <summary>Call when interact‐ray target comes in or out of range</summary>
        public static void RaiseInteractableInRangeChanged(bool inRange) =>
            OnInteractableInRangeChanged?.Invoke(inRange);

        /// <summary>Call when hold starts or stops</summary>
        public static void RaiseHoldingChanged(bool isHolding) =>
            OnHoldingChanged?.Invoke(isHolding);
    }
}
