/*
 * Drags symbol buttons with the mouse or first touch, then either accepts the drop as a match or
 * eases the symbol back. Update routes input to InputDown, InputMove and InputUp only while
 * GameManager is not building a list; the return animation runs every frame regardless. InputDown
 * grabs the EventSystem's selected object and records whether it sits in the top or bottom half of
 * the screen; InputUp asks CheckSymbolMatch, which tests the dropped symbol against the opposite
 * row by position and sprite. A match starts a new list during play, or restarts after game over
 * once the death timer has run out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Controller : MonoBehaviour {

    public static Controller Instance;
    /// <summary>
    /// Position of the grabbed symbol at grab time; drag offsets are added to it, and GameManager
    /// uses it to put the symbol back at game over.
    /// </summary>
    [HideInInspector]
    public Vector3 originalButtonPos;
    /// <summary>
    /// Pointer position at grab time, so the symbol moves by the pointer's offset instead of
    /// snapping its centre to the pointer.
    /// </summary>
    private Vector3 _originalMousePos;
    /// <summary>
    /// Symbol being dragged, or null when none; InputMove and InputUp skip their work while it is
    /// null.
    /// </summary>
    [HideInInspector]
    public Transform symbolTransform;
    /// <summary>
    /// True when the grab started above mid-screen height; CheckSymbolMatch then compares against
    /// the bottom row, and against the top row when false.
    /// </summary>
    [HideInInspector]
    public bool selectingTop;
    /// <summary>
    /// Set to the dragged symbol and its start position on each successful match.
    /// </summary>
    [HideInInspector]
    public Transform matchingTransform;
    [HideInInspector]
    public Vector3 matchingPos;

    /// <summary>
    /// Lerp fraction per second for the return animation; larger values bring the symbol back
    /// faster.
    /// </summary>
    public float symbolReturnSpeed;
    /// <summary>
    /// While true, Update eases movingTransform toward movingDestination.
    /// </summary>
    private bool movingSymbolBack;
    private Transform movingTransform;
    private Vector3 movingDestination;
    /// <summary>
    /// Largest per-axis gap between a dropped symbol and a target slot for the drop to count; both
    /// the x and y gaps must be under their limits.
    /// </summary>
    public float yDiff = 10;
    public float xDiff = 10;
    
    void Awake()
    {
        Instance = this;
        movingSymbolBack = false;
    }

    void Update()
    {
        if (!GameManager.Instance.creatingList)
        {
            // On mobile only the first touch is read; stationary and cancelled phases are ignored.
            if (GameManager.Instance.isMobile)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.touches[0].phase == TouchPhase.Began)
                    {
                        InputDown(Input.touches[0].position);
                    }
                    else if (Input.touches[0].phase == TouchPhase.Moved)
                    {
                        InputMove(Input.touches[0].position);
                    }
                    else if (Input.touches[0].phase == TouchPhase.Ended)
                    {
                        InputUp();
                    }
                }
            }
            else
            {
                // The press frame is tested first, so it reaches InputDown and not also InputMove.
                if (Input.GetMouseButtonDown(0))
                {
                    InputDown(Input.mousePosition);
                }
                else if (Input.GetMouseButton(0))
                {
                    InputMove(Input.mousePosition);
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    InputUp();
                }
            }
        }

        if (movingSymbolBack)
        {
            // A per-frame Lerp slows as it nears the target and never quite arrives, so within 0.5
            // units the position is snapped and the animation ends.
            if (Vector3.Distance(movingTransform.position, movingDestination) < 0.5f)
            {
                movingTransform.position = movingDestination;
                movingSymbolBack = false;
            }
            else
            {
                movingTransform.position = Vector3.Lerp(movingTransform.position, movingDestination, symbolReturnSpeed * Time.deltaTime);
            }
        }
    }

    private void InputDown(Vector3 inputPosition)
    {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // A symbol still easing back is snapped home so the new grab starts from a settled
            // layout; the next Update finds it within 0.5 units and ends the animation.
            if (movingSymbolBack)
            {
                movingTransform.position = movingDestination;
            }

            symbolTransform = EventSystem.current.currentSelectedGameObject.transform;
            originalButtonPos = symbolTransform.position;
            _originalMousePos = inputPosition;

            // UI siblings drawn last appear on top, so the symbol and then its row holder are
            // moved last to keep the dragged symbol above everything else.
            symbolTransform.SetAsLastSibling();
            // Screen.height / 2 is integer division; on a 1920-pixel-high screen a symbol at y 961
            // counts as top.
            if(originalButtonPos.y > Screen.height / 2)
            {
                selectingTop = true;
                ReferenceManager.Instance.topSymbolHolderTransform.SetAsLastSibling();
            }
            else
            {
                selectingTop = false;
                ReferenceManager.Instance.bottomSymbolHolderTransform.SetAsLastSibling();
            }
            Debug.Log("New symbol grabbed");
        }
    }

    private void InputMove(Vector3 inputPosition)
    {
        if (symbolTransform != null)
        {
            // Example: grabbed at (100,200) with the pointer at (90,210); the pointer at (150,260)
            // puts the symbol at (160,250).
            symbolTransform.position = originalButtonPos + (inputPosition - _originalMousePos);
        }
    }

    private void InputUp()
    {
        if (symbolTransform != null)
        {
            // A failed drop starts the return animation; a successful one leaves positioning to
            // GameManager.
            if (!CheckSymbolMatch())
            {
                movingDestination = originalButtonPos;
                movingTransform = symbolTransform;
                movingSymbolBack = true;
            }
            symbolTransform = null;
        }
        // Clearing the selection stops a later press that selects nothing from grabbing this
        // object again.
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Scans the first NumSymbols / 2 slots of the opposite row and returns true at the first slot
    /// within xDiff and yDiff whose Image sprite equals the dragged symbol's sprite. After game
    /// over, a match while deathTimer is still positive puts the symbol back yet still returns
    /// true, so no return animation starts.
    /// </summary>
    private bool CheckSymbolMatch()
    {
        if (!selectingTop)
        {
            // With NumSymbols at 6 this checks top slots 0 to 2.
            for (int x = 0; x < GameManager.Instance.NumSymbols / 2; x++)
            {
                if (Mathf.Abs(ReferenceManager.Instance.topSymbolTransforms[x].position.y - symbolTransform.position.y) < yDiff)
                {
                    if (Mathf.Abs(ReferenceManager.Instance.topSymbolTransforms[x].position.x - symbolTransform.position.x) < xDiff)
                    {
                        if (symbolTransform.GetComponent<Image>().sprite == ReferenceManager.Instance.topSymbolImages[x].sprite)
                        {
                            matchingTransform = symbolTransform;
                            matchingPos = originalButtonPos;
                            if (!GameManager.Instance.gameOver)
                            {
                                GameManager.Instance.NewList();
                                Debug.Log("Matching Top Symbol!");
                                AudioManager.Instance.matchSound.Play();
                            }
                            else
                            {
                                if(GameManager.Instance.deathTimer <= 0)
                                {
                                    GameManager.Instance.Restart();
                                    AudioManager.Instance.matchSound.Play();
                                }
                                else
                                {
                                    symbolTransform.position = originalButtonPos;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
        }
        else
        {
            // Same test as above, for a symbol grabbed from the top row.
            for (int x = 0; x < GameManager.Instance.NumSymbols / 2; x++)
            {
                if (Mathf.Abs(ReferenceManager.Instance.bottomSymbolTransforms[x].position.y - symbolTransform.position.y) < yDiff)
                {
                    if (Mathf.Abs(ReferenceManager.Instance.bottomSymbolTransforms[x].position.x - symbolTransform.position.x) < xDiff)
                    {
                        if (symbolTransform.GetComponent<Image>().sprite == ReferenceManager.Instance.bottomSymbolImages[x].sprite)
                        {
                            matchingTransform = symbolTransform;
                            matchingPos = originalButtonPos;
                            if (!GameManager.Instance.gameOver)
                            {
                                GameManager.Instance.NewList();
                                Debug.Log("Matching Bottom Symbol!");
                                AudioManager.Instance.matchSound.Play();
                            }
                            else
                            {
                                if (GameManager.Instance.deathTimer <= 0)
                                {
                                    GameManager.Instance.Restart();
                                    AudioManager.Instance.matchSound.Play();
                                }
                                else
                                {
                                    symbolTransform.position = originalButtonPos;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
}
