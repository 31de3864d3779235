/// <summary>
/// Enum with three values: none, drone and helm, with none as zero.
/// </summary>
public enum HookType
{
    none,
    drone,
    helm
}
