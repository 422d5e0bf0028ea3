/*
 * Shares through its static Instance the scene objects the other scripts read, all filled in
 * before Awake, and in Awake records where each symbol starts as its home. The home arrays match
 * the transform arrays in length and index, so topSymbolPositions[x] is the home of
 * topSymbolTransforms[x]. Awake throws if either transform array is still null.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the scene objects the other scripts read, and the symbols' home positions.
/// </summary>
public class ReferenceManager : MonoBehaviour {

    public static ReferenceManager Instance;
    public Transform topSymbolHolderTransform;
    public Transform bottomSymbolHolderTransform;
    public Transform[] topSymbolTransforms;
    public Transform[] bottomSymbolTransforms;
    public Image[] topSymbolImages;
    public Image[] bottomSymbolImages;
    public Animator[] topSymbolAnimators;
    public Animator[] bottomSymbolAnimators;
    /// <summary>
    /// Hidden because Awake fills these from the transforms, replacing anything set beforehand.
    /// </summary>
    [HideInInspector]
    public Vector3[] topSymbolPositions;
    [HideInInspector]
    public Vector3[] bottomSymbolPositions;
    public GameObject[] healthIcons;
    public GameObject inAppPurchaseHolder;
    public Text scoreText;
    public Text highScoreText;
    public Image timerBackground;
    public Image timerForeground;
    public Animator handTouchAnimator;
    public Animator scoreAnimator;
    public Animator bestRankAnimator;
    public Animator currentRankAnimator;
    public Animator nextRankAnimator;

    void Awake()
    {
        Instance = this;
        // The positions in the scene are the homes that ResetSymbolPositions puts symbols back to.
        topSymbolPositions = new Vector3[topSymbolTransforms.Length];
        bottomSymbolPositions = new Vector3[bottomSymbolTransforms.Length];
        for (int x = 0; x < topSymbolTransforms.Length; x++)
        {
            // Vector3 is a struct, so the stored home keeps its value when the symbol is later
            // moved.
            topSymbolPositions[x] = topSymbolTransforms[x].position;
        }
        for (int x = 0; x < bottomSymbolTransforms.Length; x++)
        {
            bottomSymbolPositions[x] = bottomSymbolTransforms[x].position;
        }
    }
}
