using UnityEngine;
using BeltezaGames;

/// <summary>
/// A coin that GameManager pools: the player drives into it to collect it, and it goes back to the pool.
/// </summary>
public class ItemController : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            CoinManager.Instance.CoinsCollected++;
            CoinManager.Instance.AddCoins(1);
            gameObject.SetActive(false);
        }
    }
}
