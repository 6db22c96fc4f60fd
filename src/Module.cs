using System.Collections.Generic;
using UnityEngine;

namespace EvolvingModularRobots
{
    /// <summary>
    /// One building block of a robot: a body (the first child) with the joint that attaches it to
    /// its parent, the sites where children connect, and the box used for the collision check.
    /// </summary>
    public class Module : MonoBehaviour
    {
        /// <summary>
        /// The joint that attaches this module's body to its parent. The root has none.
        /// </summary>
        public ConfigurableJoint attachmentJoint;

        /// <summary>
        /// The joints that a controller drives.
        /// </summary>
        public List<ConfigurableJoint> joints = new List<ConfigurableJoint>();

        /// <summary>
        /// The sites where children connect, indexed by a node's connection_site.
        /// </summary>
        public List<Transform> connectionSites = new List<Transform>();

        /// <summary>
        /// The site that meets the parent's connection site.
        /// </summary>
        public Transform parentConnectionSite;

        /// <summary>
        /// A box a little smaller than the body, checked for overlaps when the module is added.
        /// </summary>
        public GameObject colliderBox;

        public List<Rigidbody> rigidBodies = new List<Rigidbody>();

        [SerializeField]
        private Color moduleColor = Color.white;

        [SerializeField]
        private Color controllerColor = Color.white;

        public Color ModuleColor => moduleColor;

        public Color ControllerColor => controllerColor;

        /// <summary>
        /// The connection site with that index, or null when the module has no such site.
        /// </summary>
        public Transform GetConnectionSite(int index)
        {
            if (index < 0 || index >= connectionSites.Count)
            {
                return null;
            }
            return connectionSites[index];
        }

        /// <summary>
        /// Sets the target of the attachment joint, if there is one, to these Euler angles.
        /// </summary>
        public void SetJointTargetRotation(Vector3 eulerAngles)
        {
            if (attachmentJoint != null)
            {
                attachmentJoint.targetRotation = Quaternion.Euler(eulerAngles);
            }
        }

        public void SetModuleColor(Color color)
        {
            moduleColor = color;
        }

        public void SetControllerColor(Color color)
        {
            controllerColor = color;
        }

        /// <summary>
        /// Removes the attachment joint, as the root has no parent to attach to.
        /// </summary>
        public void RemoveConfigurableJoint()
        {
            if (attachmentJoint != null)
            {
                joints.Remove(attachmentJoint);
                Destroy(attachmentJoint);
                attachmentJoint = null;
            }
        }

        /// <summary>
        /// Same as RemoveConfigurableJoint.
        /// </summary>
        public void RemoveFixedJoint()
        {
            RemoveConfigurableJoint();
        }
    }
}
