/*
 * Walks a melee enemy down to a goal height, then repeatedly waits, lunges down to y = -4, damages
 * the player and slides back. MovePosition hands off to Attack, and Attack hands back to
 * MovePosition once the enemy is above maxY or cantAttack is set. That happens when KnockBack
 * pushes the enemy up, so it walks down again afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeleeEnemy : Enemy
{
    public float minimumGoalY = -2.3f;
    private float maxY;
    private float currentGoalY;

    private Vector3 currentPos;
    private Vector3 attackPos;

    public float attackDelay = 0.6f;
    public float attackSpeed = 5f;

    private bool cantAttack = false;

    public override void OnObjectSpawn()
    {
        base.OnObjectSpawn();

        // The goal band is 0.25 units tall. With the default -2.3, non-boss goals fall between
        // -2.3 and -2.05.
        maxY = minimumGoalY + 0.25f;
        cantAttack = false;
        StartCoroutine(MovePosition());
    }

    IEnumerator MovePosition()
    {
        if (!boss)
            currentGoalY = Random.Range(minimumGoalY, maxY);
        else
            currentGoalY = minimumGoalY;

        while (this.transform.position.y >= currentGoalY)
        {
            this.transform.Translate(Vector3.down * Time.deltaTime * speed * (1 - cardManager.card_enemyMoveSlow));
            yield return null;
        }

        currentPos = this.transform.position;
        // The lunge keeps x and z and only changes y, from the stop point down to -4.
        attackPos = new Vector3(this.transform.position.x, -4, this.transform.position.z);

        StartCoroutine(Attack());
    }

    IEnumerator Attack()
    {
        float lerpVal = 0;
        float delayVal = 0;

        while (this.transform.position.y < maxY && !cantAttack)
        {
            ///////////////////////////////////////////////////////// 공격 딜레이
            delayVal = 0;
            lerpVal = 0;

            // A larger attackDelayBuffAmount shortens this wait. For example, 0.5 with the default
            // 0.6 gives 0.3 s.
            while (attackDelay * (1 - attackDelayBuffAmount) > delayVal && this.transform.position.y < maxY && !cantAttack)
            {
                delayVal += Time.deltaTime;
                yield return null;
            }

            ///////////////////////////////////////////////////////// 공격 돌진
            while (lerpVal <= 1 && this.transform.position.y < maxY && !cantAttack)
            {
                lerpVal += Time.deltaTime * attackSpeed * (1 + attackDelayBuffAmount);
                // Squaring the progress makes the lunge start slow and speed up. At lerpVal 0.5
                // the enemy has covered only a quarter of the distance.
                float interpolation = Mathf.Pow(lerpVal, 2);
                this.transform.position = Vector3.Lerp(currentPos, attackPos, interpolation);

                yield return null;
            }

            // Damage lands only if the lunge finished without a knockback lifting the enemy or
            // setting cantAttack.
            if (this.transform.position.y < maxY && !cantAttack)
            {
                SoundManager.Instance.EnemyMeleeAttackSound();
                gameManager.TakePlayerDamage(finalDamage);
            }
            

            ///////////////////////////////////////////////////////// 원상복귀
            while (lerpVal >= 0 && this.transform.position.y < maxY && !cantAttack)
            {
                lerpVal -= Time.deltaTime * attackSpeed * (1 + attackDelayBuffAmount);
                // The clamp matters because squaring a negative lerpVal would give a positive
                // value and nudge the enemy back toward the attack point on the last step.
                float interpolation = Mathf.Pow(Mathf.Max(lerpVal, 0), 2);
                this.transform.position = Vector3.Lerp(currentPos, attackPos, interpolation);

                yield return null;
            }
        }

        yield return null;
        StartCoroutine(MovePosition());
    }

    public override void KnockBack(float knockbackAmount)
    {
        float fixAmount = knockbackAmount;
        if(this.transform.position.y < maxY)
        {
            // Adding the gap below maxY guarantees the push ends above maxY. For example, at y =
            // -3 with maxY -2.05 and knockback 1, the push is 1.95.
            fixAmount += maxY - this.transform.position.y;
            cantAttack=true;
        }

        // Coroutines cannot be started on an inactive object.
        if(this.gameObject.activeSelf)
            StartCoroutine(KnockBackExcution(fixAmount));
    }

    public override IEnumerator KnockBackExcution(float knockbackAmount)
    {
        while (knockbackAmount > 0)
        {
            // Speed grows with the remaining distance to the power 1.5, with a floor of 0.5 so the
            // end of the push does not crawl. Each frame subtracts exactly what it moves, so the
            // total travel is the knockback amount plus at most one frame's overshoot.
            float interpolation = Mathf.Pow(Mathf.Max(knockbackAmount, 0.5f), 1.5f);

            this.transform.Translate(Vector3.up * Time.deltaTime * interpolation * 2.5f);
            knockbackAmount -= Time.deltaTime * interpolation * 2.5f;
            yield return null;
        }
        cantAttack=false;
    }
}
