/*
 * Slides a window between two local positions. Start places it at Original. Show activates it and
 * moves it to Destination. Hide moves it back to Original, then deactivates it. Both moves run in
 * Update at MoveSpeed × 40 units per second.
 */
using UnityEngine;

public class WindowMove : MonoBehaviour {

    public float MoveSpeed = 10f;

    public Vector2 Destination;
    public Vector2 Original;

    private float _speedFactor = 40f;
    enum MoveMode {
        None = 0,
        MoveIn = 1,
        MoveOut = 2,
    }
    private MoveMode _moveMode = MoveMode.None;

    void Start() {
        transform.localPosition = Original;
    }

	void Update () {
        // For example, the default 10 × 40 at 60 fps gives about 6.7 units per frame.
        float speed = MoveSpeed * Time.deltaTime * _speedFactor;
        // 移进
        if (_moveMode == MoveMode.MoveIn) {

            // Within 0.1 the window snaps exactly onto the target and stops.
            if (Vector3.Distance(transform.localPosition, Destination) <= 0.1) { 
                transform.localPosition = Destination;
                _moveMode = MoveMode.None;
            } else {
                transform.localPosition = 
                    Vector2.MoveTowards(transform.localPosition, Destination, speed);
            }
        }

        // 移出
        if (_moveMode == MoveMode.MoveOut) {
            if (Vector3.Distance(transform.localPosition, Original) <= 0.1) {
                // Deactivating also stops Update until Show is called again.
                gameObject.SetActive(false);
                _moveMode = MoveMode.None;
            } else {
                transform.localPosition = 
                    Vector2.MoveTowards(transform.localPosition, Original, speed);
            }
        }


	}

    public void Show() {
        // Show does nothing while the object is still active, so it cannot reverse a move-out in
        // progress.
        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
            _moveMode = MoveMode.MoveIn;
        }
    }

    public void Hide() {
        if (gameObject.activeSelf) {
            // Calling Hide during a move-in turns it around at once.
            _moveMode = MoveMode.MoveOut;
        }
    }
}
