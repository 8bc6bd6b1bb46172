namespace AdvancedToolsBL
{
    /// <summary>
    /// No member is zero, so a default value matches none of these.
    /// </summary>
    public enum Win7RecoveryPartition
    {
        Present = 0x1,//a new Win7 recovery partition is there
        NonPresent = 0x2,//Either no recovery partition or win XP tools partition is there
        PresentNonWin7 = 0x4,//win XP tools partition is there
        Unknown = 0x8//It was not possible to detect
    }
}
