using UnityEngine;

namespace EvolvingModularRobots.UI
{
    /// <summary>
    /// Script to handle button inputs of the UI
    /// </summary>
    public class UIHandler : MonoBehaviour
    {
        /// <summary>
        /// Reference to the GameManager.
        /// </summary>
        [SerializeField]
        private GameManager gameManager;

        // Start is called before the first frame update
        void Start()
        {
            // A GameManager assigned in the inspector takes precedence. The scene is searched only
            // when none is set, and the result can still be null.
            if (gameManager == null)
            {
                gameManager = FindObjectOfType<GameManager>();
            }
        }
        // Update is called once per frame
        void Update()
        {
        }

        public void RunModularRobot()
        {
            gameManager.LoadScene(1);
        }

        public void RunSims()
        {
            gameManager.LoadScene(2);
        }
    }
}
