/*
 * On a button click, writes both dropdowns' selected values into a text label, or an error message
 * when the placeholder dropdown's value is below zero.
 */
using UnityEngine;
using TMPro;

namespace TMPro.Examples
{
    public class DropdownSample : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private TMP_Dropdown dropdownWithoutPlaceholder;
        [SerializeField]
        private TMP_Dropdown dropdownWithPlaceholder;

        public void OnButtonClick()
        {
            // Only the placeholder dropdown is checked. For example, values 2 and 0 print "2 - 0",
            // while a placeholder value of -1 prints the error whatever the other dropdown holds.
            text.text = dropdownWithPlaceholder.value > -1
                ? "Selected values:\n" + dropdownWithoutPlaceholder.value.ToString() + " - " + dropdownWithPlaceholder.value.ToString()
                : "Error: Please make a selection";
        }
    }
}
