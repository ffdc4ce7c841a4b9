/*
 * Moves an enemy shot straight down every physics step and deactivates it for reuse when it
 * touches something tagged Base, Endline or Barrier. Only a Base hit deals bulletDamage to the
 * player, and only Base and Barrier hits play a sound.
 */
using UnityEngine;

public class EnemyProjectile : Bullet
{
    protected override void FixedUpdate()
    {
        // Translate works in local space, so a shot spawned with a rotated shot point travels
        // along its own rotated down axis.
        transform.Translate(Vector3.down * Time.fixedDeltaTime * bulletSpeed);
    }

    protected override void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag("Base"))
        {
            GameManager gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
            // The integer overload excludes the upper bound, so the argument is 1 or 2.
            SoundManager.Instance.BulletHittedSound(Random.Range(1, 3));
            gameManager.TakePlayerDamage(bulletDamage);
            this.gameObject.SetActive(false);
        }

        else if(coll.CompareTag("Endline"))
        {
            this.gameObject.SetActive(false);
        }

        else if (coll.CompareTag("Barrier"))
        {
            SoundManager.Instance.ShieldBulletSound();
            this.gameObject.SetActive(false);
        }
    }
}
