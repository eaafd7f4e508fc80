/*
 * Serializable ad settings: a triggering game state, a count, a delay and ad types.
 */
using System.Collections.Generic;

[System.Serializable]
class ShowAdConfig
{
	public GameState GameStateForShowingAd = GameState.GameOver;
	public int GameStateCountForShowingAd = 3;
	public float ShowingAdDelay = 0.2f;
	public List<GoogleMgr.AdType> ListInterstitialAdType = new List<GoogleMgr.AdType>();
}
