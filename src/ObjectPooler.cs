using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of each pool's prefab under itself and hands them out by name, making a
/// new copy when all are in use.
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string name;
        public GameObject prefab;
        public int size;
    }

    public Pool[] pools;
    private Dictionary<string, Pool> poolByName = new Dictionary<string, Pool>();
    private Dictionary<string, List<GameObject>> pooledObjects = new Dictionary<string, List<GameObject>>();

    void Awake()
    {
        foreach (Pool pool in pools)
        {
            poolByName[pool.name] = pool;
            pooledObjects[pool.name] = new List<GameObject>();
            for (int i = 0; i < pool.size; i++)
            {
                pooledObjects[pool.name].Add(MakeCopy(pool));
            }
        }
    }

    GameObject MakeCopy(Pool pool)
    {
        GameObject obj = Instantiate(pool.prefab, transform);
        obj.SetActive(false);
        return obj;
    }

    public GameObject GetPooledObject(string name, Vector3 position, Quaternion rotation)
    {
        GameObject obj = pooledObjects[name].Find(o => !o.activeSelf);
        if (obj == null)
        {
            obj = MakeCopy(poolByName[name]);
            pooledObjects[name].Add(obj);
        }

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);

        foreach (IPooledObject pooledObject in obj.GetComponents<IPooledObject>())
        {
            pooledObject.OnObjectSpawn();
        }
        return obj;
    }

    public void DisableParticleSystem(GameObject obj, float delay)
    {
        StartCoroutine(DisableAfter(obj, delay));
    }

    IEnumerator DisableAfter(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        obj.SetActive(false);
    }
}
