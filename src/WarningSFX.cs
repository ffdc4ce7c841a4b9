/*
 * Plays the shared warning sound, and spawns the boss through the Spawner before deactivating its
 * own object.
 */
using UnityEngine;

public class WarningSFX : MonoBehaviour
{
    public Spawner spawner;

    public void WarningSound() => SoundManager.Instance.WarningSound();

    public void SpawnBoss()
    {
        spawner.SpawnBoss();
        gameObject.SetActive(false);
    }
}
