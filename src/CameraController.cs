/*
 * Keeps a single camera instance and moves it after the player every frame with SmoothDamp. It
 * holds the height and depth offsets that were measured in Start. On depth, the camera only moves
 * forward. It follows the player sideways only once the player is no longer Living, and then uses
 * the slower game-over smooth time.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public static CameraController Instance { get; private set; }

    private float originalZDistance = 0;
    private float originalYDistance = 0;

    [SerializeField] private float smoothTimeInGameplay = 0.1f;
    [SerializeField] private float smoothTimeInGameOver = 0.5f;

    private Vector3 velocity = Vector3.zero;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A newer camera wins, and the whole GameObject of the older one is destroyed.
            DestroyImmediate(Instance.gameObject);
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Start()
    {
        // PlayerController.Instance must already be set when Start runs.
        originalZDistance = PlayerController.Instance.transform.position.z - transform.position.z;
        originalYDistance = transform.position.y - PlayerController.Instance.transform.position.y;
    }

    void Update()
    {
        float currentXDistance = (PlayerController.Instance.transform.position - transform.position).x;
        float currentZDistance = PlayerController.Instance.transform.position.z - transform.position.z;
        float currentYDistance = transform.position.y - PlayerController.Instance.transform.position.y;

        // Example: with an original gap of 10 and a current gap of 12, the camera steps 2 forward.
        // A gap of 8 gives 0, so the camera never backs up.
        float newZDistance = currentZDistance - originalZDistance;
        if (newZDistance < 0f)
            newZDistance = 0f;

        // This is positive when the camera has dropped closer to the player than at the start, and
        // it lifts the camera back to its original height.
        float newYDistance = originalYDistance - currentYDistance;

        if(PlayerController.Instance.PlayerState == PlayerState.Living)
        {
            currentXDistance = 0;
        }
        Vector3 newCameraPosition = transform.position + new Vector3(currentXDistance, newYDistance, newZDistance);
        float smoothTime = PlayerController.Instance.PlayerState == PlayerState.Living ? smoothTimeInGameplay : smoothTimeInGameOver;

        // The velocity field carries over between frames, which keeps SmoothDamp's motion
        // continuous.
        transform.position = Vector3.SmoothDamp(transform.position, newCameraPosition, ref velocity, smoothTime);
    }

    public void ResetCamera()
    {
        transform.position = new Vector3(0,transform.position.y, transform.position.z);
    }
}
