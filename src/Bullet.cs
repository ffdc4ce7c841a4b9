using UnityEngine;

/// <summary>
/// The player's bullet: flies along its own up axis and damages the first enemy it touches.
/// </summary>
public class Bullet : MonoBehaviour
{
    [HideInInspector]
    public float bulletDamage;
    [HideInInspector]
    public float bulletSpeed;

    protected virtual void FixedUpdate()
    {
        transform.Translate(Vector3.up * Time.fixedDeltaTime * bulletSpeed);
    }

    protected virtual void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag("Enemy"))
        {
            coll.GetComponent<Enemy>().TakeDamage(bulletDamage);
            this.gameObject.SetActive(false);
        }
        else if (coll.CompareTag("Endline"))
        {
            this.gameObject.SetActive(false);
        }
    }
}
