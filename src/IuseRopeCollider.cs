/// <summary>
/// Marks an object, such as a buoy, whose fixed rope gets a solid collider of its own.
/// </summary>
public interface IuseRopeCollider
{
}
