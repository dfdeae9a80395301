using UnityEngine;

public class BrokenPiece : MonoBehaviour
{
    /// <summary>
    /// Every spawned piece must have this set before the encounter counts as fixed.
    /// </summary>
    public bool _IsAttached = false;
    public Rigidbody rb;
    private GameController _GameController;
    public AudioClip ConnectNoise;
    // Start is called before the first frame update
    void Start()
    {
        rb = this.GetComponent<Rigidbody>();
        _GameController = FindObjectOfType<GameController>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void Fuse()
    {
    }

    private void OnCollisionStay(Collision collision)
    {
        // Check if the colliding object is also a BrokenPiece
        if (collision.gameObject.GetComponent<BrokenPiece>())
        {
            // Pieces spawn at one point. Until spawning ends they are blown apart instead of
            // fused, so they scatter first.
            if (!_GameController._IsSpawning)
            {
                _GameController.FuseObjects(this.rb, collision.rigidbody);
                _IsAttached = true;
                _GameController.GetComponent<AudioSource>().PlayOneShot(ConnectNoise);
            }
            else
            {
                collision.rigidbody.AddExplosionForce(500f, transform.position, 15, 60f);
            }
        }
    }
}
