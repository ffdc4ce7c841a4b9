/*
 * Turns each touch-drag position on this panel into a GameManager bullet shot.
 */
using UnityEngine;

public class TouchPanel : MonoBehaviour
{
    public GameManager gameManager;
    private void OnTouchDrag(Vector2 pos)
    {
        //Bullet
        gameManager.ShootBullet(pos);
    }
}
