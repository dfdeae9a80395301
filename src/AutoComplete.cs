using UnityEngine;

/// <summary>
/// After DelaySeconds this marks the sibling BrokenPiece attached, so ObjectsAllTogether can pass
/// without any fusing.
/// </summary>
public class AutoComplete : MonoBehaviour
{
    public float DelaySeconds = 5f;
    private float _Timer;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        _Timer += Time.deltaTime;
        if (_Timer > DelaySeconds)
        {
            _Timer = 0f;
            this.gameObject.GetComponent<BrokenPiece>()._IsAttached = true;
        }
    }
}
