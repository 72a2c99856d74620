// The host's part, and no more: boot, build the basement scene from code with the game's own
// classes, play it with scripted input (walk to null, click the button, walk out) and print what
// happens as it happens.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

Host.Boot();
SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"{Time.time,5:F2}s scene loaded: {scene.name}");

// Everything sits under one inactive root, field values set as the scene asset holds them; it then
// wakes up at once, as a loaded scene does.
var basement = new GameObject("Basement");
basement.SetActive(false);
GameObject Make(string name, Vector3 at, Transform parent, params Type[] components)
{
    var go = new GameObject(name);
    go.transform.SetParent(parent ?? basement.transform);
    go.transform.position = at;
    foreach (Type t in components) go.AddComponent(t);
    return go;
}

GameObject player = Make("Player", new Vector3(0f, 1f, 0f), null, typeof(CharacterController), typeof(PlayerScript));
player.tag = "Player";
Make("Main Camera", new Vector3(0f, 1.6f, 0f), null, typeof(Camera), typeof(CameraScript)).tag = "MainCamera";
Make("GameController", Vector3.zero, null, typeof(GameControllerScript));

Transform canvas = Make("Canvas", Vector3.zero, null, typeof(RectTransform), typeof(Canvas)).transform;
GameObject template = Make("Caption", Vector3.zero, canvas, typeof(RectTransform), typeof(CanvasGroup), typeof(CaptionController));
Make("CaptionText", Vector3.zero, template.transform, typeof(RectTransform), typeof(TextMeshProUGUI));
var captions = Make("CaptionManager", Vector3.zero, null, typeof(CaptionManager)).GetComponent<CaptionManager>();
captions.captionTemplate = template;
captions.canvasTransform = canvas;
var counter = Make("Counter", Vector3.zero, canvas, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
counter.text = "7/7";

GameObject nul = Make("Null", new Vector3(0f, 1f, 17f), null);
nul.SetActive(false);
var appears = Make("NullAppearsAgain", new Vector3(0f, 1f, 15f), null, typeof(NullAppearsAgain)).GetComponent<NullAppearsAgain>();
appears.player = player;
appears.nullGameObject = nul;
appears.oldCounterText = counter;
var lights = Make("BasementLight", new Vector3(0f, 3f, 15f), null, typeof(TileLightingCustomizer)).GetComponent<TileLightingCustomizer>();
lights.disableLight = true;
var button = Make("PowerButton", new Vector3(1f, 1f, 15f), null, typeof(ButtonActivation)).GetComponent<ButtonActivation>();
button.player = player;
button.oldCounterText = counter;
button.nullGameObject = nul;
button.tileLightingScripts = new[] { lights };
Make("WayOut", new Vector3(0f, 1f, 25f), null, typeof(LeaveTheBasement)).GetComponent<LeaveTheBasement>().player = player;
basement.SetActive(true);

// Frame by frame, the counter text and each caption that appears.
string shown = counter.text;
var seen = new HashSet<CaptionController>();
void Play(float seconds)
{
    for (float end = Time.unscaledTime + seconds - 1e-4f; Time.unscaledTime < end;)
    {
        Host.Frame();
        if (!counter) continue;
        if (counter.text != shown) Console.WriteLine($"{Time.time,5:F2}s counter: {shown = counter.text}");
        foreach (CaptionController c in canvas.GetComponentsInChildren<CaptionController>())
            if (seen.Add(c))
            {
                TextMeshProUGUI text = c.transform.Find("CaptionText").GetComponent<TextMeshProUGUI>();
                Console.WriteLine($"{Time.time,5:F2}s caption: {text.text} {text.color}");
            }
    }
}

Play(0.1f);
Host.Press(KeyCode.W);       // walk to null
while (player.transform.position.z < 14.5f) Play(Host.FrameTime);
Host.Release(KeyCode.W);
Play(0.5f);
Host.Tap(KeyCode.Mouse0);    // the power button, within reach
Play(0.5f);
Host.Press(KeyCode.W);       // to the way out
Play(2f);
