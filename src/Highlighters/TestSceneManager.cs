/*
 * Shows one GameObject from a list at a time. Start hides them all and shows the first. The arrow
 * keys, or the public Next and Previous methods, hide all and show the neighbouring entry with
 * wraparound. Update writes a 1-based "n / count" label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Highlighters
{
    public class TestSceneManager : MonoBehaviour
    {
        public List<GameObject> objectsToShow = new List<GameObject>();
        public Text text;

        private int currentObjectActiveID = 0;

        void Start()
        {
            foreach (var item in objectsToShow)
            {
                item.SetActive(false);
            }
            if (objectsToShow.Count > 0)
                objectsToShow[0].SetActive(true);
        }

        private void Update()
        {
            // With an empty list, the label and keys are skipped.
            if (objectsToShow.Count < 1)
            {
                return;
            }

            if (text != null)
                text.text = (currentObjectActiveID + 1) + " / " + objectsToShow.Count;

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Previous();
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Next();
            }
        }

        public void Next()
        {
            foreach (var item in objectsToShow)
            {
                item.SetActive(false);
            }
            currentObjectActiveID += 1;
            // Wraps past the end: with 3 objects, index 2 becomes 3 % 3 = 0.
            currentObjectActiveID = currentObjectActiveID % objectsToShow.Count;

            objectsToShow[currentObjectActiveID].SetActive(true);
        }

        public void Previous()
        {
            foreach (var item in objectsToShow)
            {
                item.SetActive(false);
            }
            currentObjectActiveID -= 1;
            if (currentObjectActiveID < 0)
            {
                // Stepping back from the first entry lands on the last.
                currentObjectActiveID = objectsToShow.Count - 1;
            }

            objectsToShow[currentObjectActiveID].SetActive(true);
        }
    }
}
