namespace EvolvingModularRobots
{
    /// <summary>
    /// Field used to select the Debugmode in the Unity editor.
    /// </summary>
    public enum DebugMode
    {
        /// <summary>
        /// None is the zero value and therefore the default for an unset DebugMode field.
        /// </summary>
        None,
        Full
    }
}
