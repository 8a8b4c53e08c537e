/// The capture-the-flag match as ctf.php tells it.
///
/// Waiting or playing, and each side's ready countdown in seconds (0 = not
/// ready).
[System.Serializable]
public class CTFState {
    public string state = "waiting";
    public int blueReady;
    public int redReady;
}
