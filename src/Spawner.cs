/*
 * Spawns a stage's enemies, junk foes and bonus boxes, and its boss on request, through object
 * pools at randomly chosen spawn points. Start first fixes the theme and a speed factor from the
 * current stage, because all three endless coroutines read those fields on every loop. Each
 * coroutine waits a random time around its configured rate and then pulls the named object from a
 * pool. SpawnBoss is public and spawns only once per call.
 */
using System.Collections;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public ObjectPooler enemyObjectPooler;
    public ObjectPooler boxObjectPooler;
    public Transform[] spawnPos;
    public Transform bossSpawnPos;
    public EnemyName[] enemies;
    public float boxSpawnProbability = 0.25f;
    public float boxSpawnTime = 15.0f;
    public string[] boxName;
    private float spawnSpeedControlValue = 1.0f;
    private CardManager cardManager;
    private GameManager gameManager;
    private int currentThemeNumber;

    /// <summary>
    /// One spawn table per theme, indexed by the theme number; maxSpecies is indexed by stage % 5,
    /// so it needs at least five entries.
    /// </summary>
    [System.Serializable]
    public class EnemyName
    {
        public string[] enemyName;
        public string[] trashName;
        public string mini;
        public string boss;
        public float enemySpawnRate;
        public float trashSpawnRate;
        public int[] maxSpecies;
    }

    private void Awake()
    {
        cardManager = GameObject.Find("CardManager").GetComponent<CardManager>();
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    private void Start()
    {
        SetTheme();
        SetSpawnSpeed();
        StartCoroutine(SpawnEnemy());
        StartCoroutine(SpawnTrash());
        StartCoroutine(SpawnBox());
    }

    private void SetSpawnSpeed()
    {
        // Later stages get a smaller factor and so shorter waits, for example stage 10 gives 1 +
        // 0.5 - 0.1 = 1.4, and from stage 70 on the factor stays at 0.8.
        spawnSpeedControlValue = Mathf.Clamp(1.0f + (0.5f - DataManager.Instance.currentStage * 0.01f), 0.8f, 1.5f);
    }

    private IEnumerator SpawnEnemy()
    {
        while (true)
        {
            // The wait is 0.4 to 1.6 times the rate, so a rate of 2 with factor 1.4 gives 1.12 to
            // 4.48 seconds.
            yield return new WaitForSeconds(spawnSpeedControlValue * Random.Range(enemies[currentThemeNumber].enemySpawnRate * 0.4f, enemies[currentThemeNumber].enemySpawnRate * 1.6f));
            // The integer Random.Range excludes its upper bound, so a maxSpecies value of 3 lets
            // only the first three enemy names spawn.
            enemyObjectPooler.GetPooledObject(enemies[currentThemeNumber].enemyName[Random.Range(0, enemies[currentThemeNumber].maxSpecies[DataManager.Instance.currentStage % 5])], spawnPos[Random.Range(0, spawnPos.Length)].position, Quaternion.identity);
        }
    }

    private IEnumerator SpawnTrash()
    {
        while(true)
        {
            yield return new WaitForSeconds(spawnSpeedControlValue * Random.Range(enemies[currentThemeNumber].trashSpawnRate * 0.4f, enemies[currentThemeNumber].trashSpawnRate * 1.6f));
            enemyObjectPooler.GetPooledObject(enemies[currentThemeNumber].trashName[Random.Range(0, enemies[currentThemeNumber].trashName.Length)], spawnPos[Random.Range(0, spawnPos.Length)].position, Quaternion.identity);
        }
    }

    public void SpawnBoss()
    {
        // The last stage of each five-stage block (remainder 4) gets the full boss, and the others
        // get the mini boss.
        if (DataManager.Instance.currentStage % 5 != 4)
            enemyObjectPooler.GetPooledObject(enemies[currentThemeNumber].mini, bossSpawnPos.position, Quaternion.identity);
        else
            enemyObjectPooler.GetPooledObject(enemies[currentThemeNumber].boss, bossSpawnPos.position, Quaternion.identity);
    }

    private IEnumerator SpawnBox()
    {
        // Stage 0 gets exactly one box after 20 seconds, and then the coroutine ends.
        if (DataManager.Instance.currentStage == 0)
        {
            yield return new WaitForSeconds(20.0f);
            boxObjectPooler.GetPooledObject(boxName[Random.Range(0, boxName.Length)], spawnPos[Random.Range(0, spawnPos.Length)].position, Quaternion.identity);
        }
        else
        {
            while (true)
            {
                yield return new WaitForSeconds(Random.Range(boxSpawnTime * 0.4f, boxSpawnTime * 1.6f));
                if (boxSpawnProbability * (1 + cardManager.card_getBoxIncrease) * (1 + gameManager.towerSkill_getBoxAmountUp) > Random.Range(0.0f, 1.0f))
                {
                    boxObjectPooler.GetPooledObject(boxName[Random.Range(0, boxName.Length)], spawnPos[Random.Range(0, spawnPos.Length)].position, Quaternion.identity);
                    // Each box lowers the base chance by 30 percent, so 0.25 becomes 0.175 and
                    // then 0.1225.
                    boxSpawnProbability *= 0.7f;
                }
            }
        }
    }

    private void SetTheme()
    {
        // Five stages share a theme and the eight themes repeat, so stage 42 gives 8 % 8 = theme
        // 0.
        currentThemeNumber = (DataManager.Instance.currentStage / 5) % 8;
    }
}
