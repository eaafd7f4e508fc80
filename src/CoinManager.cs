/*
 * Keeps the coin balance in PlayerPrefs under "COINS" and counts the coins of the current run
 * separately. Instance points at the live manager from Awake until that manager is destroyed.
 */
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// The coin balance, kept in PlayerPrefs, and the coins collected in this run.
    /// </summary>
    public class CoinManager : MonoBehaviour
    {
        public const string COINS_PPK = "COINS";

        public static CoinManager Instance { get; private set; }
        public int Coins
        {
            get
            {
                return PlayerPrefs.GetInt(COINS_PPK, 0);
            }
        }
        public int CoinsCollected { get; set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Reads the stored balance fresh and writes the sum back. It reaches disk only when
        /// PlayerPrefs.Save runs.
        /// </summary>
        public void AddCoins(int amount)
        {
            PlayerPrefs.SetInt(COINS_PPK, Coins + amount);
        }
    }
}
