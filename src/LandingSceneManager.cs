/*
 * Keyboard shortcuts for the landing scene: H shows or hides the first child object, R asks the
 * persistent GameManager for a manual reset, and keys 1 to 3 load the scene with that build index
 * through it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvolvingModularRobots
{
    public class LandingSceneManager : MonoBehaviour
    {
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                // Only the first child is toggled. The early returns mean at most one shortcut
                // acts per frame.
                var toggleObject = transform.GetChild(0).gameObject;
                toggleObject.SetActive(!toggleObject.activeSelf);
                return;
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                FindObjectOfType<GameManager>().HandleResetInput();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                FindObjectOfType<GameManager>().LoadScene(1);
                return;
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                FindObjectOfType<GameManager>().LoadScene(2);
                return;
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                FindObjectOfType<GameManager>().LoadScene(3);
            }
        }

        public void LoadScene(int sceneNumber)
        {
            FindObjectOfType<GameManager>().LoadScene(sceneNumber);
        }
        
    }
}
