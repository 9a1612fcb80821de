// Stand-in for Opsive's shared input (Opsive.Shared.Input); not the package. A PlayerInput keeps the
// names of the look axes it reads; a PlayerInputProxy hands its look names on to its PlayerInput.
using UnityEngine;

namespace Opsive.Shared.Input
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] protected string m_HorizontalLookInputName = "Mouse X";
        [SerializeField] protected string m_VerticalLookInputName = "Mouse Y";

        public virtual string HorizontalLookInputName { get => m_HorizontalLookInputName; set => m_HorizontalLookInputName = value; }
        public virtual string VerticalLookInputName { get => m_VerticalLookInputName; set => m_VerticalLookInputName = value; }
    }

    public class PlayerInputProxy : PlayerInput
    {
        [SerializeField] protected PlayerInput m_PlayerInput;

        public PlayerInput PlayerInput => m_PlayerInput;
        public override string HorizontalLookInputName { get => m_PlayerInput.HorizontalLookInputName; set => m_PlayerInput.HorizontalLookInputName = value; }
        public override string VerticalLookInputName { get => m_PlayerInput.VerticalLookInputName; set => m_PlayerInput.VerticalLookInputName = value; }
    }
}
