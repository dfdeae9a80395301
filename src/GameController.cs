/*
 * Runs a series of customer encounters as a per-frame state machine, one customer asset per
 * encounter in list order. Setup spawns the customer's broken pieces and character and starts the
 * arrival line. Intro slides the character in, and Fixing waits until every BrokenPiece reports
 * _IsAttached. Fixed pauses, then Outro launches the fused object upward while the character
 * leaves. Cleanup destroys everything and moves to the next customer or ends the game. BrokenPiece
 * reads _IsSpawning and calls FuseObjects, so that flag and the piece list are the state shared
 * with the pieces.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

/// <summary>
/// Stages of one encounter in the order Update moves through them; Cleanup returns to Setup until
/// the customers run out, then GameEnd.
/// </summary>
public enum CurrentEncounterState
{
    Setup, Intro, Fixing, Fixed, Outro, Cleanup, GameEnd
}

public class GameController : MonoBehaviour
{
    private List<BrokenPiece> _BrokenObjects = new List<BrokenPiece>();

    public AudioClip DefaultInNoise;
    public AudioClip DefaultOutNoise;
    public AudioClip DefaultConnectNoise;

    public List<CustomerScriptableAsset> Customers;

    private GameObject CharacterSprite;
    public float CustomerSpeed = 20f;

    private Rigidbody MainObjectRB;

    public Transform CharacterSpawn;
    public Transform CharacterDespawn;

    public TMP_Text _SpeachBubble;
    public GameObject PauseMenu;

    /// <summary>
    /// Changed by Update, except that SpawnObjects sets Intro.
    /// </summary>
    CurrentEncounterState _EncounterState = CurrentEncounterState.Setup;
    /// <summary>
    /// Index into Customers; once it passes the end, CurrentCustomer returns null and the game
    /// ends.
    /// </summary>
    int CurrentEncounterIndex = 0;

    /// <summary>
    /// While true, touching BrokenPieces push each other apart instead of fusing; Setup sets it and
    /// Fixing clears it after _WaitTime seconds.
    /// </summary>
    public bool _IsSpawning = false;
    /// <summary>
    /// One timer shared by Fixing, Fixed and GameEnd, so Fixed starts from whatever value Fixing
    /// left in it.
    /// </summary>
    private float _Timer = 0f;
    private float _WaitTime = 3f;

    private AudioSource _AudioSource;
    private void Awake()
    {
        _AudioSource = GetComponent<AudioSource>();

        // Writes default sounds into the customer assets themselves, but only when both defaults
        // are set.
        if (DefaultInNoise != null && DefaultOutNoise != null)
        {
            foreach (CustomerScriptableAsset customerSeting in Customers)
            {
                if (customerSeting.InSound == null)
                    customerSeting.InSound = DefaultInNoise;

                if (customerSeting.OutSound == null)
                    customerSeting.OutSound = DefaultOutNoise;
            }
        }
    }

    /// <summary>
    /// Returns null once the index runs past the list, e.g. index 3 with 3 customers; callers test
    /// the result with Unity's object-to-bool check.
    /// </summary>
    CustomerScriptableAsset CurrentCustomer()
    {
        if (Customers.Count <= CurrentEncounterIndex)
            return null;

        return Customers[CurrentEncounterIndex];
    }

    // Update is called once per frame
    void Update()
    {
       
        switch (_EncounterState)
        {
            case CurrentEncounterState.Setup:
                // Without a current customer, Setup does nothing and the state stays here.
                if (CurrentCustomer())
                {
                    if (CurrentCustomer().PlayerImage)
                    {
                        // Spawns the character 25 units along x from CharacterSpawn so Intro can
                        // slide it in; at the default CustomerSpeed of 20 that takes 1.25 seconds.
                        CharacterSprite = Instantiate(CurrentCustomer().PlayerImage, CharacterSpawn.position + new Vector3(25, 0, 0), CharacterSpawn.rotation);
                    }
                    else
                    {
                        // testing pedestal
                        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        CharacterSprite = Instantiate(sphere, CharacterSpawn.position + new Vector3(25,0,0), CharacterSpawn.rotation);
                        // Only the clone is kept; the source primitive is destroyed.
                        Destroy(sphere);
                    }

                    _IsSpawning = true;

                    // SpawnObjects switches the state to Intro, so this branch runs once per
                    // customer.
                    SpawnObjects(CurrentCustomer());
                    _AudioSource.PlayOneShot(CurrentCustomer().InSound);
                    StartCoroutine(RevealText(CurrentCustomer().InText));
                }

                break;

            case CurrentEncounterState.Intro:

                float step = CustomerSpeed * Time.deltaTime; // calculate distance to move
                CharacterSprite.transform.position = Vector3.MoveTowards(CharacterSprite.transform.position, CharacterSpawn.position, step);

                // MoveTowards does not overshoot, so the character ends within 0.05 of the spawn
                // point and the state advances.
                if (Vector3.Distance(CharacterSprite.transform.position, CharacterSpawn.position) < 0.05f)
                {
                    _EncounterState = CurrentEncounterState.Fixing;
                }

                break;

            case CurrentEncounterState.Fixing:
                _Timer += Time.deltaTime;
                // After 3 seconds (_WaitTime) pieces may fuse; the timer then keeps resetting
                // every 3 seconds while _IsSpawning stays false.
                if (_Timer > _WaitTime)
                {
                    _IsSpawning = false; //Allows objects to be destroyed and collide with fused items
                    _Timer = 0f;
                }
                
                // lazy check solution
                if (ObjectsAllTogether())
                {
                    _EncounterState = CurrentEncounterState.Fixed;
                    // The first piece's Rigidbody, or the one on a parent it was fused under,
                    // stands for the whole fused object in Outro and Cleanup.
                    MainObjectRB = GetParentRB(_BrokenObjects[0].gameObject);
                }

                break;

            case CurrentEncounterState.Fixed:
                Debug.Log("Fixed");
                _Timer += Time.deltaTime;
                // Holds the fixed object for up to _WaitTime seconds before the leaving sound and
                // text.
                if (_Timer > _WaitTime)
                {
                    _EncounterState = CurrentEncounterState.Outro;
                    _Timer = 0f;
                    _AudioSource.PlayOneShot(CurrentCustomer().OutSound);
                    StartCoroutine(RevealText(CurrentCustomer().OutText));
                }
                break;

            case CurrentEncounterState.Outro:
                // fly up
                MainObjectRB.detectCollisions = false;
                // This impulse is added every frame of Outro, and with collisions off the object
                // rises through everything.
                MainObjectRB.AddForce(Vector3.up * 300, ForceMode.Impulse);
                // fly out
                step = CustomerSpeed * 2 * Time.deltaTime; // calculate distance to move
                // Leaves at twice CustomerSpeed; Cleanup begins once the character is within 0.05
                // of CharacterDespawn.
                CharacterSprite.transform.position = Vector3.MoveTowards(CharacterSprite.transform.position, CharacterDespawn.position, step);
                if (Vector3.Distance(CharacterSprite.transform.position, CharacterDespawn.position) < 0.05f)
                {
                    _EncounterState = CurrentEncounterState.Cleanup;
                }
                break;

            case CurrentEncounterState.Cleanup:
                if (MainObjectRB)
                {
                    Destroy(MainObjectRB.gameObject);
                }
                // Destroys every spawned piece, including any fused under MainObjectRB, and
                // empties the list for the next customer.
                foreach (BrokenPiece piece in _BrokenObjects)
                    Destroy(piece.gameObject);
                _BrokenObjects.Clear();
                
                if (CharacterSprite)
                {
                    Destroy(CharacterSprite);
                }

                // Advancing the index decides between the next Setup and GameEnd.
                CurrentEncounterIndex++;
                if (!CurrentCustomer())
                {
                    Debug.Log("GAME OVER");
                    _EncounterState = CurrentEncounterState.GameEnd;
                    
                }
                else
                {
                    _EncounterState = CurrentEncounterState.Setup;
                }
                break;

            case CurrentEncounterState.GameEnd:
                _Timer += Time.deltaTime;
                // Waits 5 seconds of game time before loading the GameFinish scene.
                if (_Timer > 5)
                {
                    SceneManager.LoadScene("GameFinish");
                    _Timer = 0f;
                }

                break;
        }
    }

    /// <summary>
    /// Returns the object's own Rigidbody, or else the nearest one among its parents, which is
    /// where a fused piece's body ends up.
    /// </summary>
    Rigidbody GetParentRB(GameObject obj)
    {
        if(obj.GetComponent<Rigidbody>())
        {
            return obj.GetComponent<Rigidbody>();
        }
        else
        {
            return obj.GetComponentInParent<Rigidbody>();
        }
    }



    /// <summary>
    /// Reverses the pause set in PlayerController by restoring normal time and hiding the pause
    /// menu.
    /// </summary>
    public void ResumePlay()
    {
        Time.timeScale = 1f;
        PauseMenu.SetActive(false);
    }

    public void LoadMenu()
    {
        // Loads the scene at build index 0. Time runs again there, as the pause menu stopped it.
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);

    }

    /// <summary>
    /// Each piece prefab needs BrokenPiece on its root, since that component gets ConnectNoise and
    /// is listed for ObjectsAllTogether.
    /// </summary>
    void SpawnObjects(CustomerScriptableAsset customer)
    {
        foreach (GameObject piece in customer.GetBrokenPieces)
        {
            // All pieces spawn at this controller's position with random rotations, overlapping
            // until BrokenPiece pushes touching pieces apart during _IsSpawning.
            GameObject brokenPiece = Instantiate(piece, this.transform.position, Random.rotation);
       
            foreach (Collider brokenPieceCol in brokenPiece.GetComponentsInChildren<Collider>())
            {
                // Every object holding a collider in the piece, children included, gets the
                // Grabbable tag and layer 9.
                brokenPieceCol.gameObject.tag = "Grabbable";
                brokenPieceCol.gameObject.layer = 9;

            }

            BrokenPiece _Piece = brokenPiece.GetComponent<BrokenPiece>();

            // A customer's override wins; otherwise the controller's default connect sound is
            // used.
            if (customer.ConnectSoundOverride != null)
            {
                _Piece.ConnectNoise = customer.ConnectSoundOverride;
            }
            else
            {
                _Piece.ConnectNoise = DefaultConnectNoise;
            }

            _BrokenObjects.Add(_Piece);
            
        }

        _EncounterState = CurrentEncounterState.Intro;
        
    }

    /// <summary>
    /// True only when every listed piece has _IsAttached set; an empty list gives true.
    /// </summary>
    public bool ObjectsAllTogether()
    {
        bool value=true;
        for(int i = 0; i < _BrokenObjects.Count; i++){
            if (!_BrokenObjects[i]._IsAttached)
            {
                value= false;
            }
        }

        return value;
    }

    /// <summary>
    /// Parents object1 under object2 and destroys object1's Rigidbody component, so the piece then
    /// moves as part of object2's body. BrokenPiece calls this from both colliding pieces; after
    /// the first call one is a child of the other, so this check stops the second call from
    /// parenting them back the other way.
    /// </summary>
    public void FuseObjects(Rigidbody object1, Rigidbody object2)
    {
        if (!object1.transform.IsChildOf(object2.transform) &&
            !object2.transform.IsChildOf(object1.transform))
        {
            object1.transform.SetParent(object2.transform);
            Destroy(object1);
        }
        try
        {
            // Resets the scale of the Rigidbody found on this object or its parents; the empty
            // catch absorbs the exception when none is found.
            GetComponentInParent<Rigidbody>().transform.localScale = Vector3.one;
        }
        catch { }
    }

    /// <summary>
    /// Types text into the speech bubble one character every 0.07 seconds of scaled time, so it
    /// halts while paused. A space is shown in the same step as the letter after it: for "Hi there"
    /// the bubble shows H, Hi, Hi t, Hi th and so on.
    /// </summary>
    IEnumerator RevealText(string text)
    {
        string currentText = "";
        _SpeachBubble.SetText(currentText);
        int numCharsRevealed = 0;
        while (numCharsRevealed < text.Length)
        {
            // Stopping one short of the end keeps the index inside the string, so a trailing space
            // still gets its own step.
            while (numCharsRevealed < text.Length - 1 && text[numCharsRevealed] == ' ')
            {
                numCharsRevealed++;
            }
            numCharsRevealed = numCharsRevealed + 1;
            currentText = text.Substring(0, numCharsRevealed);
            _SpeachBubble.SetText(currentText);
            yield return new WaitForSeconds(0.07f);
        }
    }

}
