/*
 * Plays every game sound through two AudioSources: one for background music and one for one-shot
 * effects. A single instance persists across scenes. At Start it applies the music and effects
 * on/off flags from DataManager as volumes and begins the main music. Music changes go through a
 * coroutine that fades the current track out before starting the next. Each effect method plays a
 * clip with PlayOneShot. Some methods choose a clip from an array, by index or at random, and a
 * few schedule a follow-up clip with Invoke.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy themselves and leave this
    /// unchanged.
    /// </summary>
    private static SoundManager instance;

    public AudioSource BGMSource;
    public AudioClip mainBGM;
    public AudioClip ingameBGM;

    public AudioSource SFXSource;
    public AudioClip clickClip;
    public AudioClip errorClip;
    public AudioClip buyClip;
    public AudioClip successClip;
    public AudioClip warningClip;
    public AudioClip gameStartClip;
    public AudioClip treeGoldCollectClip;
    public AudioClip treeGoldArriveAtUIClip;
    public AudioClip openBoxClip;
    public AudioClip ingameCardOpenClip;

    public AudioClip towerSkillActivatedClip;

    /// <summary>
    /// Indexed directly by the weapon number passed to WeaponShootSound, so the array needs one
    /// clip for every weapon number in use.
    /// </summary>
    public AudioClip[] weaponBulletClip; //size == weapon size
    public AudioClip reloadBulletClip;

    public AudioClip[] towerBulletClip;

    public AudioClip[] multiShotClip;
    public AudioClip dumpMineClip;
    public AudioClip shieldBulletClip;
    public AudioClip smashSatelliteClip;
    public AudioClip stickyClip;
    public AudioClip knockbackClip;
    public AudioClip trashSatelliteClip;
    public AudioClip stealHealthClip;
    public AudioClip instantkillClip;
    public AudioClip explosionShotClip;
    public AudioClip bossBulletClip;
    public AudioClip[] bulletHittedClip;
    public AudioClip enemyMeleeAttackClip;
    public AudioClip[] enemyNormalShotClip;
    public AudioClip[] enemyMultiShotClip;
    public AudioClip enemyBossDeathClip;
    public AudioClip[] enemyNormalDeathClip;
    public AudioClip[] enemyTrashDeathClip;
    public AudioClip boxDeathClip;
    public AudioClip enemyBuffClip;

    public AudioClip mainCanvasAnimationClip;

    public AudioClip gameWinClip;
    public AudioClip gameLoseClip;

    public AudioClip explosionBigClip;

    public AudioClip skill_weaponReloadClip;
    public AudioClip skill_rocketClip;
    public AudioClip skill_fireworksClip;
    public AudioClip skill_healClip;
    public AudioClip skill_shieldClip;
    public AudioClip skill_explosionClip;
    public AudioClip skill_invincibleClip;
    public AudioClip powerUpClip;
    public AudioClip blackholeClip;
    public AudioClip windClip;

    /// <summary>
    /// Static volume levels applied when a channel is on; a channel that is off is muted by setting
    /// its source volume to 0 rather than stopping it.
    /// </summary>
    public static float bgmVolumeScale = 0.65f;
    public static float sfxVolumeScale = 1f;

    #region Singleton
    public static SoundManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Keeps the first instance alive across scene loads; any later copy is destroyed, so its Start
    /// never plays music a second time.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            DestroyObject(gameObject);
        }
    }
    #endregion

    // Start is called before the first frame update
    void Start()
    {
        // Volumes must be set before the music starts so that a muted channel never begins playing
        // at full volume.
        SetSoundONOFF();
        PlayMainBGM();
    }

    /// <summary>
    /// Stops the current clip and restarts with a 2-second delay; the same pattern is used for the
    /// in-game track.
    /// </summary>
    void PlayMainBGM()
    {
        BGMSource.clip = mainBGM;
        BGMSource.Stop();
        BGMSource.PlayDelayed(2f);
    }
    void PlayIngameBGM()
    {
        BGMSource.clip = ingameBGM;
        BGMSource.Stop();
        BGMSource.PlayDelayed(2f);
    }

    /// <summary>
    /// Starts the fade on this component, so destroying or disabling its GameObject ends the
    /// coroutine and no new track is played.
    /// </summary>
    public void FadeOutAndPlayMusic(bool main)
    {
        StartCoroutine(FadeoutAndPlay(main));
    }
    public IEnumerator FadeoutAndPlay(bool main)
    {
        // The volume falls by 0.3 per second of unscaled time, so the fade also runs while
        // timeScale is 0. For example, fading from 0.65 to 0.01 takes about 2.1 seconds.
        while (BGMSource.volume > 0.01f)
        {
            BGMSource.volume -= Time.unscaledDeltaTime * 0.3f;
            yield return null;
        }

        BGMSource.Stop();

        // Restores the volume after the fade, following the current bgmOff flag, so a change made
        // during the fade still takes effect.
        if (!DataManager.Instance.bgmOff)
        {
            BGMSource.volume = bgmVolumeScale;
        }
        else
        {
            BGMSource.volume = 0;
        }

        // true selects the main track and false the in-game track; both begin after the 2-second
        // delay.
        if (main)
        {
            PlayMainBGM();
        }
        else
        {
            PlayIngameBGM();
        }
    }

    /// <summary>
    /// Effects volume is set only here, and this runs only from Start, so later changes to sfxOff
    /// are not applied to SFXSource by this class.
    /// </summary>
    void SetSoundONOFF()
    {
        if (!DataManager.Instance.bgmOff)
        {
            BGMSource.volume = bgmVolumeScale;
        }
        else
        {
            BGMSource.volume = 0;
        }

        if (!DataManager.Instance.sfxOff)
        {
            SFXSource.volume = sfxVolumeScale;
        }
        else
        {
            SFXSource.volume = 0;
        }
    }

    public void ClickSound()
    {
        SFXSource.PlayOneShot(clickClip);
    }
    public void ErrorSound()
    {
        SFXSource.PlayOneShot(errorClip);
    }
    public void BuySound()
    {
        SFXSource.PlayOneShot(buyClip);
    }
    public void SuccessSound()
    {
        SFXSource.PlayOneShot(successClip);
    }
    public void WarningSound()
    {
        SFXSource.PlayOneShot(warningClip);
    }
    public void GameStartSound()
    {
        SFXSource.PlayOneShot(gameStartClip);
    }

    public void TreeGoldCollectSound()
    {
        SFXSource.PlayOneShot(treeGoldCollectClip);
    }

    public void TreeGoldArriveAtUISound()
    {
        SFXSource.PlayOneShot(treeGoldArriveAtUIClip);
    }

    public void OpenBoxSound()
    {
        SFXSource.PlayOneShot(openBoxClip);
    }
    public void IngameCardOpenSound()
    {
        SFXSource.PlayOneShot(ingameCardOpenClip);
    }

    public void TowerSkillActivatedSound()
    {
        SFXSource.PlayOneShot(towerSkillActivatedClip);
    }

    /// <summary>
    /// weaponNum must be a valid index into weaponBulletClip; otherwise the lookup throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void WeaponShootSound(int weaponNum)
    {
        SFXSource.PlayOneShot(weaponBulletClip[weaponNum]);
    }

    public void ReloadBulletSound()
    {
        SFXSource.PlayOneShot(reloadBulletClip);
    }

    /// <summary>
    /// bulletType is an int index here, not the string bulletType field on the Tower and
    /// PlayerWeapon assets.
    /// </summary>
    public void TowerBulletSound(int bulletType)
    {
        SFXSource.PlayOneShot(towerBulletClip[bulletType]);
    }

    //Tower skill sound
    public void MultiShotSound(int strength)
    {
        // strength selects the clip by index, so it must be less than the length of multiShotClip.
        SFXSource.PlayOneShot(multiShotClip[strength]);
    }
    public void DumpMineSound()
    {
        SFXSource.PlayOneShot(dumpMineClip);
    }
    public void ShieldBulletSound()
    {
        SFXSource.PlayOneShot(shieldBulletClip);
    }
    public void SmashSatelliteSound()
    {
        SFXSource.PlayOneShot(smashSatelliteClip);
    }
    public void StickySound()
    {
        SFXSource.PlayOneShot(stickyClip);
    }
    public void KnockbackSound()
    {
        SFXSource.PlayOneShot(knockbackClip);
    }
    public void TrashSatelliteSound()
    {
        SFXSource.PlayOneShot(trashSatelliteClip);
    }
    public void StealHealthSound()
    {
        // The second argument scales the source volume, so this clip plays at 70% of the current
        // effects volume.
        SFXSource.PlayOneShot(stealHealthClip, 0.7f);
    }
    public void InstantkillSound()
    {
        SFXSource.PlayOneShot(instantkillClip);
    }
    public void ExplosionShotSound()
    {
        SFXSource.PlayOneShot(explosionShotClip);
    }

    public void BossBulletShotSound()
    {
        SFXSource.PlayOneShot(bossBulletClip);
    }

    //bullet hitted sound
    public void BulletHittedSound(int bulletSize)
    {
        // bulletSize must be less than the length of bulletHittedClip.
        SFXSource.PlayOneShot(bulletHittedClip[bulletSize]);
    }

    //enemy sound
    public void EnemyMeleeAttackSound()
    {
        SFXSource.PlayOneShot(enemyMeleeAttackClip);
    }
    public void EnemyRangeAttackSound(bool multishot)
    {
        if (!multishot)
        {
            // The integer Random.Range excludes its upper bound, so any element can be picked; an
            // empty array makes the lookup throw.
            SFXSource.PlayOneShot(enemyNormalShotClip[Random.Range(0, enemyNormalShotClip.Length)]);
        }
        else
        {
            SFXSource.PlayOneShot(enemyMultiShotClip[Random.Range(0, enemyMultiShotClip.Length)]);
        }
    }
    public void EnemyBossDeathSound()
    {
        SFXSource.PlayOneShot(enemyBossDeathClip);
    }
    public void EnemyNormalDeathSound()
    {
        // Picks one of the death clips at random, which varies repeated deaths; the array must not
        // be empty.
        SFXSource.PlayOneShot(enemyNormalDeathClip[Random.Range(0, enemyNormalDeathClip.Length)]);
    }
    public void EnemyTrashDeathSound()
    {
        SFXSource.PlayOneShot(enemyTrashDeathClip[Random.Range(0, enemyTrashDeathClip.Length)]);
    }
    public void BoxDeathSound()
    {
        SFXSource.PlayOneShot(boxDeathClip);
    }
    public void EnemyBuffSound()
    {
        SFXSource.PlayOneShot(enemyBuffClip);
    }

    public void MainCanvasAnimationSound()
    {
        SFXSource.PlayOneShot(mainCanvasAnimationClip);
    }

    public void GameWinSound()
    {
        SFXSource.PlayOneShot(gameWinClip);
    }
    public void GameLoseSound()
    {
        SFXSource.PlayOneShot(gameLoseClip);
    }

    public void ExplosionBigSound()
    {
        SFXSource.PlayOneShot(explosionBigClip);
    }


    public void Skill_WeaponReloadSound()
    {
        SFXSource.PlayOneShot(skill_weaponReloadClip);
    }

    /// <summary>
    /// Plays the rocket clip at 80% volume now and the fireworks clip after a delay.
    /// </summary>
    public void Skill_BombingSound()
    {
        SFXSource.PlayOneShot(skill_rocketClip, 0.8f);

        // Invoke runs in scaled time, so while timeScale is 0 the follow-up clip waits until time
        // resumes.
        Invoke("Skill_BombingSoundNext", 1.5f);
    }

    void Skill_BombingSoundNext()
    {
        SFXSource.PlayOneShot(skill_fireworksClip);
    }

    public void Skill_HealSound()
    {
        SFXSource.PlayOneShot(skill_healClip);
    }

    public void Skill_ShieldSound()
    {
        SFXSource.PlayOneShot(skill_shieldClip);
    }

    /// <summary>
    /// Unlike Skill_BombingSound, the rocket clip plays at full volume here and is followed by the
    /// explosion clip after 1.2 seconds.
    /// </summary>
    public void RocketShootSound()
    {
        SFXSource.PlayOneShot(skill_rocketClip);

        Invoke("RocketShootSoundNext", 1.2f);
    }

    void RocketShootSoundNext()
    {
        SFXSource.PlayOneShot(skill_explosionClip);
    }

    public void InvincibleSound()
    {
        SFXSource.PlayOneShot(skill_invincibleClip);
    }

    public void Skill_PowerUpSound()
    {
        SFXSource.PlayOneShot(powerUpClip);
    }

    public void Skill_BlackholeSound()
    {
        SFXSource.PlayOneShot(blackholeClip);
    }

    public void Skill_WindSound()
    {
        SFXSource.PlayOneShot(windClip);
    }


    /// <summary>
    /// Plays the same rocket clip as Skill_BombingSound at 80% volume but with no follow-up clip.
    /// </summary>
    public void OneBombingSound()
    {
        SFXSource.PlayOneShot(skill_rocketClip, 0.8f);
    }
}
