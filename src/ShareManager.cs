/*
 * Writes a screenshot to a fixed file under Application.persistentDataPath and shares that file
 * along with the current score. Each capture overwrites the last one.
 */
using UnityEngine;
using NativeSharing;

namespace BeltezaGames
{
    /// <summary>
    /// Saves a screenshot of the crash and hands it to the phone's share sheet.
    /// </summary>
    public class ShareManager : MonoBehaviour
    {
        public static ShareManager Instance { get; private set; }

        public string ScreenshotPath
        {
            get
            {
                return System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
            }
        }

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

        public void CreateScreenshot()
        {
            ScreenCapture.CaptureScreenshot(ScreenshotPath);
        }

        /// <summary>
        /// Shares whatever file is at ScreenshotPath, so CreateScreenshot must have run before
        /// this. Needs ScoreManager.Instance to be set.
        /// </summary>
        public void NativeShare()
        {
            ShareSheet.Share(ScreenshotPath, "My score: " + ScoreManager.Instance.Score);
        }
    }
}
