/*
 * Moves a suicide enemy down every physics step, scaled by (1 - card_enemyMoveSlow), so 0.3 gives
 * 70% speed. On touching the Base it spawns a pooled explosion, plays a sound that depends on
 * trash, damages the player and deactivates itself.
 */
using UnityEngine;

public class SelfDestructiveEnemy : Enemy
{
    public string explosionParticleName;

    void FixedUpdate()
    {
        transform.Translate(Vector3.down * Time.fixedDeltaTime * speed * (1 - cardManager.card_enemyMoveSlow));
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag("Base"))
        {
            GameObject selfDestructiveObj = particleObjectPooler.GetPooledObject(explosionParticleName, this.transform.position, Quaternion.identity);
            if(!trash)
                SoundManager.Instance.InstantkillSound();
            else
                SoundManager.Instance.EnemyTrashDeathSound();
            particleObjectPooler.DisableParticleSystem(selfDestructiveObj, 2f);
            // This enemy deals basicDamage, while the melee and ranged enemies use finalDamage.
            gameManager.TakePlayerDamage(basicDamage);

            this.gameObject.SetActive(false);
        }
    }
}
