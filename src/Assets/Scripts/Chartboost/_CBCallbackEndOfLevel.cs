/// <summary>
/// Ad callback component, attachable through Chartboost.SetDelegate(Type), that logs each
/// interstitial event through the base class. When an interstitial closes, is clicked or fails to
/// load, it then advances ChapterManager to the next level and starts the game; a dismissal only
/// logs.
/// </summary>
public class _CBCallbackEndOfLevel : _CBCallback {
    public override void didDismissInterstitial(string message) {
        base.didDismissInterstitial(message);
    }

    public override void didCloseInterstitial(string message) {
        base.didCloseInterstitial(message);
        GameRegainFocusCallback();
    }

    public override void didClickInterstitial(string message) {
        base.didClickInterstitial(message);
        GameRegainFocusCallback();
    }

    public override void didFailToLoadInterstitial(string message) {
        base.didFailToLoadInterstitial(message);
        GameRegainFocusCallback();
    }

    private void GameRegainFocusCallback() {
        ChapterManager.Instance.NextLevel();
        GUIManager.Instance.StartGame();
    }
}
