/*
 * Base for pooled enemies. Awake records the hp set on the prefab as the maximum and finds the
 * shared managers by object name. OnObjectSpawn resets hp and the attack delay buff and scales
 * damage by stage each time the pool hands the enemy out. TakeDamage lowers hp, and at zero or
 * below plays a death sound chosen by the boss, trash or normal kind and deactivates the object.
 * KnockBack pushes the enemy along its up axis over several frames.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// What every pooled enemy shares: full hp and damage by stage on each spawn, death, knockback.
/// </summary>
public class Enemy : MonoBehaviour, IPooledObject
{
    public float hp;
    public float speed;
    public float basicDamage;
    public bool boss;
    public bool trash;

    [HideInInspector]
    public float finalDamage;
    [HideInInspector]
    public float attackDelayBuffAmount;

    protected GameManager gameManager;
    protected CardManager cardManager;
    protected ObjectPooler particleObjectPooler;

    private float maxHp;

    protected virtual void Awake()
    {
        // maxHp must be captured before any damage, since hp itself is what drops.
        maxHp = hp;
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        cardManager = GameObject.Find("CardManager").GetComponent<CardManager>();
        particleObjectPooler = GameObject.Find("ParticleObjectPooler").GetComponent<ObjectPooler>();
    }

    public virtual void OnObjectSpawn()
    {
        // Pooled objects are reused, so an enemy returning from the pool would otherwise keep the
        // hp it died with. For example, stage 3 with a basicDamage of 10 gives a finalDamage of
        // 13.
        hp = maxHp;
        attackDelayBuffAmount = 0;
        // Each stage adds 10% of the basic damage.
        finalDamage = basicDamage * (1 + DataManager.Instance.currentStage * 0.1f);
    }

    public void TakeDamage(float damage)
    {
        hp -= damage;
        if (hp <= 0)
        {
            // boss is checked before trash, so an enemy with both flags plays the boss sound.
            if (boss)
                SoundManager.Instance.EnemyBossDeathSound();
            else if (trash)
                SoundManager.Instance.EnemyTrashDeathSound();
            else
                SoundManager.Instance.EnemyNormalDeathSound();
            this.gameObject.SetActive(false);
        }
    }

    public virtual void KnockBack(float knockbackAmount)
    {
        StartCoroutine(KnockBackExcution(knockbackAmount));
    }

    public virtual IEnumerator KnockBackExcution(float knockbackAmount)
    {
        float moved = 0;
        while (moved < knockbackAmount)
        {
            // The push moves 5 units per second, and the last step is cut short so the total never
            // passes knockbackAmount. At 60 fps, a knockback of 1 takes 12 frames.
            float step = Mathf.Min(Time.deltaTime * 5f, knockbackAmount - moved);
            this.transform.Translate(Vector3.up * step);
            moved += step;
            yield return null;
        }
    }

    public Transform FindDescendentTransform(Transform searchTransform, string descendantName)
    {
        for (int i = 0; i < searchTransform.childCount; i++)
        {
            Transform child = searchTransform.GetChild(i);
            // The search goes depth first in child order and returns the first match. It does not
            // check searchTransform itself.
            Transform found = child.name == descendantName ? child : FindDescendentTransform(child, descendantName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
