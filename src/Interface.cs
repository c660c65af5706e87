using UnityEngine;
using System.Collections;

public class Interface : MonoBehaviour {

    [System.Serializable]
    public class Health {
        public int health = 100;
    }

    public int ItemType;
    public int LevelType;
    public int SourceBlock;
    public bool IsInvincible;
    public Health health = new Health();

    private int invincibilities;

    /// <summary>
    /// A negative amount restores health; positive damage is ignored while invincible.
    /// </summary>
    public void Damage(int amount) {
        if (amount > 0 && IsInvincible) return;
        health.health -= amount;
        if (health.health <= 0)
            Die();
    }

    public void GiveInvincibility(int seconds) {
        StartCoroutine(Invincibility(seconds));
    }

    private IEnumerator Invincibility(int seconds) {
        IsInvincible = true;
        invincibilities++;
        yield return new WaitForSeconds(seconds);
        // Only the last grant still running ends the invincibility.
        if (--invincibilities == 0)
            IsInvincible = false;
    }

    /// <summary>
    /// The character ends the game; any other object goes back to its pool.
    /// </summary>
    public void Die() {
        LevelGenerator levelGenerator = GameObject.FindGameObjectWithTag("LevelGenerator").GetComponent<LevelGenerator>();
        if (gameObject.tag == "Character")
            levelGenerator.EndGame();
        else
            levelGenerator.SetFree(gameObject);
    }
}
