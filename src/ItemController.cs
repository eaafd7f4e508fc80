using UnityEngine;
using BeltezaGames;

/// <summary>
/// An item of the road that GameManager pools: a coin, which the player collects by driving into it, or a
/// ground piece, which has no collider. Either goes back to its pool once the camera has passed it.
/// </summary>
public class ItemController : MonoBehaviour
{
    private void OnBecameInvisible()
    {
        gameObject.SetActive(false);
    }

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
