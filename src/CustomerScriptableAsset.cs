/*
 * Holds one customer as an asset: character prefab, name, broken-piece prefabs read through
 * GetBrokenPieces, arrival and leaving texts and sounds. GameController fills missing In and Out
 * sounds.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CustomerProfile", menuName = "VelleLio/New Customer Profile", order = 1)]
public class CustomerScriptableAsset : ScriptableObject
{
    public GameObject PlayerImage;

    public string CharacterName;

    public List<GameObject> GetBrokenPieces
    {
        get
        {
            return BrokenPieces;
        }
    }

    [SerializeField] List<GameObject> BrokenPieces;

    public string InText;
    public string OutText;

    public AudioClip InSound;
    public AudioClip OutSound;

    /// <summary>
    /// When null, spawned pieces get GameController's DefaultConnectNoise instead.
    /// </summary>
    public AudioClip ConnectSoundOverride;
}
