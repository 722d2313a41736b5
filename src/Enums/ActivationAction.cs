/*
 * Its lowercased name, such as "activate", begins the activation tool's command.
 */
namespace GrapeCity.Installers.Ultimate.Enums
{
    public enum ActivationAction
    {
        Activate,
        Deactivate
    }
}
