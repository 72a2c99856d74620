/*
 * Runs an addition or subtraction quiz that the player answers by carrying a balloon to the
 * machine. Start hides the notebook and builds an equation whose result, 0 to 9, indexes one of
 * two balloon name lists chosen by differentMachine. A click in range judges the carried balloon
 * by name, plays feedback, pops that balloon group and reveals the notebook after a delay. The
 * correct and wrong flags lock the machine until GenerateEquation runs again.
 */
using UnityEngine;
using TMPro;

public class MathMachineScript : MonoBehaviour
{
    [Header("Equation Interface")]
    public TextMeshProUGUI num1Text;
    public TextMeshProUGUI num2Text;
    public TextMeshProUGUI numSymbolText;
    public TextMeshProUGUI numAnswerText;
    /// <summary>
    /// Only read in Update: while it shows exactly 1/7 in impossible mode, the equation is
    /// scrambled.
    /// </summary>
    public TextMeshProUGUI text;

    [Header("Interaction Settings")]
    public float maxInteractionDistance = 4f;
    public BoxCollider answerCollider;
    public GameObject playerGameObject;
    public GameObject machineNotebook;
    public BaldiScript baldiScript;
    public float machineSoundPriority = 10f;

    [Header("State Flags")]
    public bool correct;
    public bool wrong;
    public bool usePlaceholder;
    public bool impossibleQuestion;
    public bool differentMachine; 

    [Header("Audio Settings")]
    public AudioSource mathMachineAudioSource;
    public AudioClip audCorrect;
    public AudioClip audWrong;
    public AudioClip audCorrectPlaceholder;
    public AudioClip audWrongPlaceholder;

    /// <summary>
    /// Index i holds the exact GameObject name of the balloon that answers i. Names are compared
    /// exactly, so respawned clones match only because BalloonScript strips (Clone) from their
    /// names.
    /// </summary>
    [Header("Dynamic Balloon Names")]
    public string[] balloonNames = new string[]
    {
        "Balloon_0", "Balloon_1", "Balloon_2", "Balloon_3", "Balloon_4",
        "Balloon_5", "Balloon_6", "Balloon_7", "Balloon_8", "Balloon_9"
    };

    public string[] differentMachineBalloonNames = new string[]
    {
        "DiffBalloon_0", "DiffBalloon_1", "DiffBalloon_2", "DiffBalloon_3", "DiffBalloon_4",
        "DiffBalloon_5", "DiffBalloon_6", "DiffBalloon_7", "DiffBalloon_8", "DiffBalloon_9"
    };

    public int number1;
    public int number2;
    public string operationSymbol;
    public int correctAnswer; 

    private void Start()
    {
        if (machineNotebook != null) machineNotebook.SetActive(false);
        GenerateEquation();
    }

    private void Update()
    {
        // Runs every frame until an answer is given, so the jumbled characters keep changing; -1
        // falls outside every name list, so any delivered balloon is judged wrong.
        if (impossibleQuestion && !correct && !wrong && text != null && text.text == "1/7")
        {
            if (num1Text != null) num1Text.text = GetJumbledString(1);
            if (num2Text != null) num2Text.text = GetJumbledString(1);
            if (numSymbolText != null) numSymbolText.text = GetJumbledString(1);
            if (numAnswerText != null) numAnswerText.text = " ";

            correctAnswer = -1; 
        }

        if (Input.GetMouseButtonDown(0))
        {
            CheckPlayerDistanceInteraction();
        }
    }

    private void CheckPlayerDistanceInteraction()
    {
        if (correct || wrong) return;
        if (playerGameObject == null || answerCollider == null) return;

        // Distance is measured to the answer collider's transform, not its surface, and no aim is
        // needed; any click within range counts.
        float distToMachine = Vector3.Distance(playerGameObject.transform.position, answerCollider.transform.position);
        if (distToMachine <= maxInteractionDistance)
        {
            BalloonScript heldBalloon = null;
            // Takes the first carried balloon found in the scene; with none carried the click does
            // nothing.
            BalloonScript[] allBalloons = FindObjectsOfType<BalloonScript>();

            foreach (BalloonScript b in allBalloons)
            {
                if (b != null && b.isPickedUp)
                {
                    heldBalloon = b;
                    break;
                }
            }

            if (heldBalloon != null)
            {
                // Stays as this sentinel when correctAnswer is out of range, such as -1 in
                // impossible mode, so the name test fails.
                string targetBalloonName = "IMPOSSIBLE_VALUE_NONE";
                string[] activeBalloonSet = differentMachine ? differentMachineBalloonNames : balloonNames;
                
                if (correctAnswer >= 0 && correctAnswer < activeBalloonSet.Length)
                {
                    targetBalloonName = activeBalloonSet[correctAnswer];
                }

                string heldObjectName = heldBalloon.gameObject.name;

                if (heldObjectName == targetBalloonName)
                {
                    ProcessAnswer(true);
                }
                else
                {
                    ProcessAnswer(false);
                }

                // Started on the machine rather than the balloon, so the delay survives the
                // balloon being destroyed; the notebook appears after either answer.
                StartCoroutine(DelayedNotebookActivation(0.65f));
                
                // Called last so the name is read and the answer judged before the balloon and its
                // group are popped.
                heldBalloon.DestroyCarryResetBalloon();
            }
        }
    }

    private System.Collections.IEnumerator DelayedNotebookActivation(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (machineNotebook != null)
        {
            machineNotebook.SetActive(true);
        }
    }

    public void GenerateEquation()
    {
        correct = false;
        wrong = false;
        bool valid = false;

        // Rejection sampling: 7 + 5 = 12 and 3 - 8 = -5 are discarded and redrawn, so the loop
        // ends only with a result from 0 to 9.
        while (!valid)
        {
            // The integer overload excludes the upper bound, giving 0 to 9; Range(0, 2) below
            // picks the operator with even odds.
            number1 = Random.Range(0, 10);
            number2 = Random.Range(0, 10);

            if (Random.Range(0, 2) == 0)
            {
                operationSymbol = "+";
                correctAnswer = number1 + number2;
            }
            else
            {
                operationSymbol = "-";
                correctAnswer = number1 - number2;
            }

            if (correctAnswer >= 0 && correctAnswer <= 9) valid = true;
        }

        if (num1Text != null) num1Text.text = number1.ToString();
        if (num2Text != null) num2Text.text = number2.ToString();
        if (numSymbolText != null) numSymbolText.text = operationSymbol;
        if (numAnswerText != null) numAnswerText.text = " ";
    }

    private string GetJumbledString(int length)
    {
        char[] characters = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '#', '?', '!' };
        string result = "";
        for (int i = 0; i < length; i++)
        {
            result += characters[Random.Range(0, characters.Length)].ToString();
        }
        return result;
    }

    private void ProcessAnswer(bool isCorrect)
    {
        AudioClip soundClip = null;
        string captionContent = "";
        Color captionColor = Color.white;

        if (isCorrect)
        {
            correct = true;
            wrong = false;
            // Both outcomes report the machine's position to baldiScript with
            // machineSoundPriority; a wrong answer also calls GetAngry first.
            if (baldiScript != null) baldiScript.Hear(transform.position, machineSoundPriority);
            soundClip = usePlaceholder ? audCorrectPlaceholder : audCorrect;
            captionContent = usePlaceholder ? "Wow!!!!!" : "[Correct]";
            captionColor = Color.green;
        }
        else
        {
            correct = false;
            wrong = true;
            if (baldiScript != null) 
            {
                baldiScript.GetAngry(1f);
                baldiScript.Hear(transform.position, machineSoundPriority);
            }
            soundClip = usePlaceholder ? audWrongPlaceholder : audWrong;
            captionContent = usePlaceholder ? "[BUZZ]" : "[INCORRECT]";
            captionColor = Color.red;
        }

        if (numAnswerText != null)
        {
            // Shows the real result, or a random character when the answer is -1.
            numAnswerText.text = (correctAnswer == -1) ? GetJumbledString(1) : correctAnswer.ToString();
        }

        PlaySound(soundClip);

        // The caption lasts as long as the clip and is skipped when no clip is assigned for the
        // current placeholder setting.
        if (CaptionManager.Instance != null && soundClip != null)
        {
            CaptionManager.Instance.SpawnCaption(transform, captionContent, captionColor, soundClip.length);
        }
    }

    private void PlaySound(AudioClip clip)
    {
        if (mathMachineAudioSource != null && clip != null)
        {
            mathMachineAudioSource.PlayOneShot(clip);
        }
    }
}
