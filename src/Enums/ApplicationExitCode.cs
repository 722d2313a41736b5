namespace GrapeCity.Installers.Ultimate.Enums
{
    /// <summary>
    /// The activation tool's exit codes.
    /// </summary>
    public enum ApplicationExitCode
    {
        Success = 0,
        Failed = 1
    }
}
