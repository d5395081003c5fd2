namespace GARVOLIA.Edu.InfoStick.EduTools.Entities.Enums
{
    /// <summary>
    /// Member values rise with the framework version, so a plain numeric comparison orders them; a
    /// newer member needs a value above Net472 to keep that order.
    /// </summary>
    public enum NetVersion
    {
        /// <summary>
        /// .NET Framework 4.5
        /// </summary>
        Net45 = 378389,

        /// <summary>
        /// .NET Framework 4.5.1
        /// </summary>
        Net451 = 378675,

        /// <summary>
        /// .NET Framework 4.5.2
        /// </summary>
        Net452 = 379893,

        /// <summary>
        /// .NET Framework 4.6
        /// </summary>
        Net46 = 393295,

        /// <summary>
        /// .NET Framework 4.6.1
        /// </summary>
        Net461 = 394254,

        /// <summary>
        /// .NET Framework 4.6.2
        /// </summary>
        Net462 = 394802,

        /// <summary>
        /// .NET Framework 4.7
        /// </summary>
        Net47 = 460798,

        /// <summary>
        /// .NET Framework 4.7.1
        /// </summary>
        Net471 = 461308,

        /// <summary>
        /// .NET Framework 4.7.2
        /// </summary>
        Net472 = 461808
    }
}
