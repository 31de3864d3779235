/// <summary>
/// Two callbacks, each given the implementer's own collider and the other game object.
/// </summary>
public interface ICollisionTrigger
{
    void OnColliderEnter(UnityEngine.Collider myCollider, UnityEngine.GameObject other);
    void OnColliderExit(UnityEngine.Collider myCollider, UnityEngine.GameObject other);
}
