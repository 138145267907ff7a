/*
 * Window that puts another window behind a random addition problem answered on a numpad. Awake
 * wires each value button to append its value (up to five characters) and the delete button to
 * remove the last character. EvaluateEquation checks each change. A correct two-digit answer opens
 * the meta store window or the parent window, depending on whether ShowMetaStoreAfter was called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFrameWindowParentLock : GUIFrameWindow
{
    public Text equation;
    public Text input;
    public Transform numpadButtonsParent;
    public GUIFrameWindow parentWindow;
    public GUIFrameWindowMetastore metaStoreWindow;
    public Animator inputTextAnimator;

    /// <summary>
    /// -1 until Show creates the first equation.
    /// </summary>
    private int equationSum = -1;
    public bool wantToShowMetaStore;
    private bool _AllowLoadMetaStore = true;

    public override void Awake()
    {
        base.Awake();
        var numpadValueButtonControllers = numpadButtonsParent.GetComponentsInChildren<NumpadValueButtonController>();

        foreach (var buttonController in numpadValueButtonControllers)
        {
            buttonController.GetComponent<Button>().onClick.AddListener(() => {
                if (input.text.Length < 5)
                {
                    input.text += buttonController.value;
                    inputTextAnimator.SetTrigger("CHANGED");

                    // A single character is not checked yet. From two characters on, each entry is
                    // checked, and any input longer than two counts as wrong.
                    if (input.text.Length > 1)
                    {
                        EvaluateEquation(input.text.Length);
                    }
                }
            });
        }

        numpadButtonsParent.GetComponentInChildren<NumpadDeleteButtonController>().GetComponent<Button>().onClick.AddListener(() => {
            if (input.text.Length > 0)
            {
                input.text = input.text.Substring(0, input.text.Length - 1);
                // The shorter input is checked again; an empty string fails TryParse, so nothing
                // happens.
                EvaluateEquation(input.text.Length);
            }
        });
    }

    public void ShowMetaStoreAfter()
    {
        wantToShowMetaStore = true;

        // The flag stops repeated calls from sending another clients request until a correct
        // answer opens the store and enables loading again.
        if (_AllowLoadMetaStore)
        {
            _AllowLoadMetaStore = false;
            new ServerRequest<MetaStoreData[]>("clients")
            {
                positiveAction = delegate(MetaStoreData[] msd) {
                    metaStoreWindow.LoadMetaStoreImages(msd);
                },
                negativeAction = delegate (ServerResponse a) {
                    Debug.LogError("The meta store is currently offline :(");
                }
            }.Send();
        }
    }

    /// <summary>
    /// Only two-digit input is compared with the sum. Example: 23 + 4 = 27, typing 2 then 7 opens
    /// the target. Any other input, wrong or longer, triggers WRONG.
    /// </summary>
    void EvaluateEquation(int textLength)
    {
        int input = -1;
        if (int.TryParse(this.input.text, out input))
        {
            if (textLength == 2)
            {
                // numpad input ended
                if (equationSum == input)
                {
                    // right!
                    if (wantToShowMetaStore)
                    {
                        metaStoreWindow.Show();
                        _AllowLoadMetaStore = true;
                        wantToShowMetaStore = false;
                    }
                    else
                    {
                        parentWindow.Show();
                    }
                    return;
                }
            }

            inputTextAnimator.SetTrigger("WRONG");
        }
    }

    public override void Show()
    {
        base.Show();
        // Show clears this flag, so ShowMetaStoreAfter must come after Show for a correct answer
        // to open the store.
        wantToShowMetaStore = false;
        input.text = string.Empty;
        CreateEquation();
    }

    void CreateEquation()
    {
        // Integer Random.Range excludes the upper bound, so a is 10 to 90 and b is 1 to 9. The sum
        // is then 11 to 99, always two digits.
        int a = Random.Range(10, 90 + 1);
        int b = Random.Range(1, 10);

        equationSum = a + b;

        equation.text = a + " + " + b + " = ?";
    }
}
