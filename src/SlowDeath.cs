/*
 * Removes one health every DamageDelay seconds until health reaches zero; with 3 health and a 4
 * second delay it hits at 4, 8 and 12 seconds.
 */
using UnityEngine;
using System.Collections;

public class SlowDeath : MonoBehaviour {

    public int DamageDelay = 4;

    private Interface inter;
    private WaitForSeconds delay;

    private void Start() {
        inter = GetComponent<Interface>();
        delay = new WaitForSeconds(DamageDelay);
        StartCoroutine(Die());
    }

    private IEnumerator Die() {
        while(inter.health.health > 0) {
            yield return delay;
            inter.Damage(1);
        }
    }
}
