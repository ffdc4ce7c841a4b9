/// <summary>
/// Contract with one method, OnObjectSpawn, for objects handled by an object pool.
/// </summary>
public interface IPooledObject
{
    void OnObjectSpawn();
}
