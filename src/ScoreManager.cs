/*
 * Keeps the run's score and the best score. The best is read from PlayerPrefs once in Awake and
 * written back each time AddScore takes the score above it. Instance is set in Awake and cleared
 * when that manager is destroyed.
 */
using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// The score of the run, and the best score, which is kept in PlayerPrefs.
    /// </summary>
    public class ScoreManager : MonoBehaviour
    {
        public const string BEST_SCORE_PPK = "BEST_SCORE";

        public static ScoreManager Instance { get; private set; }
        public int Score { get; private set; }
        public int BestScore { get; private set; }

        private void Awake()
        {
            Instance = this;
            BestScore = PlayerPrefs.GetInt(BEST_SCORE_PPK, 0);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Clears only the run's score; the best score and its stored value are kept.
        /// </summary>
        public void Reset()
        {
            Score = 0;
        }

        /// <summary>
        /// For example, with the best at 10, adding 3 to a score of 9 makes both 12 and stores 12.
        /// </summary>
        public void AddScore(int amount)
        {
            Score += amount;
            if (Score > BestScore)
            {
                BestScore = Score;
                PlayerPrefs.SetInt(BEST_SCORE_PPK, BestScore);
            }
        }
    }
}
