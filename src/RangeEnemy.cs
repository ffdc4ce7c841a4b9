/*
 * Walks a ranged enemy down to a goal height, then fires volleys of pooled projectiles from every
 * child of the shotPos descendant until it is above maxY, after which it walks down again. Awake
 * caches the pooler and shot points once per object. OnObjectSpawn sets maxY and starts
 * MovePosition, which hands off to NormalShootProjectile and back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RangeEnemy : Enemy
{
    private ObjectPooler objectPooler;

    public string projectileName;

    public float minimumGoalY = 3;
    private float maxY;
    private float currentGoalY;

    public float shootDelay = 1;
    public float projectileSpeed = 10;
    public int shootCount = 1;

    [HideInInspector]
    public Transform shotPosParent;
    [HideInInspector]
    public Transform[] shotPos;
    private string shotPosParentString = "shotPos";

    protected override void Awake()
    {
        base.Awake();

        objectPooler = GameObject.Find("BulletObjectPooler").GetComponent<ObjectPooler>();
        shotPosParent = FindDescendentTransform(this.transform, shotPosParentString);
        // The array is sized by the number of children, so the prefab's shotPos children alone
        // decide how many projectiles each round fires.
        shotPos = new Transform[shotPosParent.childCount];

        for (int i = 0; i < shotPosParent.childCount; i++)
        {
            shotPos[i] = shotPosParent.GetChild(i).GetComponent<Transform>();
        }
    }

    public override void OnObjectSpawn()
    {
        base.OnObjectSpawn();
        // maxY is 20% above minimumGoalY. With the default 3, non-boss goals fall between 3 and
        // 3.6.
        maxY = minimumGoalY * 1.2f;
        StartCoroutine(MovePosition());
    }

    IEnumerator MovePosition()
    {
        if(!boss)
        {
            currentGoalY = Random.Range(minimumGoalY, maxY);
        }

        else
        {
            currentGoalY = minimumGoalY;
        }

        while (this.transform.position.y>=currentGoalY)
        {
            this.transform.Translate(Vector3.down * Time.deltaTime * speed * (1f - cardManager.card_enemyMoveSlow));
            yield return null;
        }
        
        StartCoroutine(NormalShootProjectile());
    }

    IEnumerator NormalShootProjectile()
    {
        // The enemy pauses one second after arriving before its first volley.
        yield return new WaitForSeconds(1f);

        // The height check happens only between volleys, so a volley already started finishes even
        // after the enemy is pushed up.
        while (this.transform.position.y < maxY)
        {
            // Each volley is shootCount rounds 0.15 s apart, with one projectile per shot point
            // per round. For example, shootCount 3 with 2 shot points gives 6 projectiles over 0.3
            // s.
            for(int i=0; i< shootCount; i++)
            {
                if(i!=0)
                {
                    yield return new WaitForSeconds(0.15f);
                }

                if(boss)
                {
                    SoundManager.Instance.BossBulletShotSound();
                }
                else if(shotPos.Length >= 4)
                {
                    SoundManager.Instance.EnemyRangeAttackSound(true);
                }
                else
                {
                    SoundManager.Instance.EnemyRangeAttackSound(false);
                }

                

                for (int j = 0; j < shotPos.Length; j++)
                {
                    GameObject bullet = objectPooler.GetPooledObject(projectileName, shotPos[j].position, shotPos[j].rotation);
                    EnemyProjectile enemyProjectile = bullet.GetComponent<EnemyProjectile>();

                    // Pooled projectiles are reused, so damage and speed are overwritten on every
                    // shot. EnemyProjectile reads these values when it moves and when it hits.
                    enemyProjectile.bulletDamage = finalDamage;
                    enemyProjectile.bulletSpeed = projectileSpeed;
                }
            }

            // attackDelayBuffAmount shortens the gap between volleys. For example, 0.2 with
            // shootDelay 1 gives 0.8 s.
            yield return new WaitForSeconds(shootDelay * (1 - attackDelayBuffAmount));
        }

        yield return null;
        StartCoroutine(MovePosition());
    }
}
